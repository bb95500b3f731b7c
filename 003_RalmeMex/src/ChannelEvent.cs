using System;

namespace RalmeMex
{
    /// <summary>
    /// 回调函数委托
    /// </summary>
    public delegate void Callback();


    /// <summary>
    /// 定义了调用回調執行器接口
    /// </summary>
    public interface ICallbackHandler
    {
        /// <summary>
        /// 执行回调
        /// </summary>
        /// <param name="callback">要执行的回调函数</param>
        void Execute(Callback callback);
    }
    /// <summary>
    /// 表示事件处理器
    /// </summary>
    /// <param name="name">事件名称</param>
    /// <param name="type">事件类型</param>
    /// <param name="info1">信息对象1</param>
    /// <param name="info2">信息对象2</param>
    /// <param name="info3">信息对象3</param>
    public delegate void ChatEventHandler(
        string name, //事件名称 
        string type, //事件类型
        Object info1, Object info2, Object info3);


    /// <summary>
    /// 表示发送上下文
    /// </summary>
    public interface ISendContext
    {
        /// <summary>
        /// 是否延时发送
        /// </summary>
        bool IsDelay { get; }
        /// <summary>
        /// 开始发送时间
        /// </summary>
        DateTime BeginTime { get; }
        /// <summary>
        /// 忽略此条信息
        /// </summary>
        void Ignore();
    }


}
