using System;

namespace WebSocketSharp {
    // Represents the method that invoke by the Func
    public delegate void Action<T1> (T1 t1);

    // Represents the method that invoke by the Func
    public delegate TR Func<TR>();

    // Represents the method that invoke by the Func
    public delegate TR Func<T1, TR> (T1 t1);

    // Represents the method that invoke by the Func
    public delegate TR Func<T1, T2, TR> (T1 t1, T2 t2);
}
