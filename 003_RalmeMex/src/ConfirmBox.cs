using System;

namespace RalmeMex
{
    /// <summary>
    /// 确认对话框接口提供者
    /// </summary>
    public interface IConfirmProvider
    {
        /// <summary>
        /// 输出确认对话框
        /// </summary>
        /// <param name="message"></param>
        /// <param name="handler"></param>
        void Confirm(string message, Action<bool> handler);
    }

    /// <summary>
    /// 异步调度器提供
    /// </summary>
    public interface IDispatcher
    {
        /// <summary>
        /// 加入异步执行队列
        /// </summary>
        /// <param name="action"></param>
        void Enqueue(Action action);
    }

}
