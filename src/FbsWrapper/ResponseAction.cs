namespace FbsWrapper
{
    /// <summary>
    /// 标示当前拦截的请求将应用什么操作
    /// </summary>
    public enum ResponseAction
    {
        /// <summary>
        ///取消该请求的执行
        ///对该请求的响应中包含一个CefSoncResponse指针，如果它是NULL构造函数会自动产生一个空白的20x的hTTPStatusCode。取消将是递归传递的。
        /// </summary>
        Cancel = 1,
        /// <summary>
        ///把该请求默默的将之发回server，而回掉所属的CefSoncResponse对象将不会作任何改变。
        ///如果请求是HTTP请求，则headerMap作为HTTP请求头。
        ///空格： 在header name 之前/后
        ///CR或者LF: 在header name/value 名称/请求值里作任何位置
        ///추:”不能出现在一个header name里
        ///: 只能出现在make header name/value分开header name/value对。
        /// </summary>
        Continue = 0,
        /// <summary>
        ///在HTTP请求发起之前把header里的数据插入进去。
        ///任何在response object里设立的值或许被添加在请求头里，这个请求的执行是同步的
        /// </summary>
        Respond = 3,
        /// <summary>
        ///简单的重定向到指定的URL,新的URL的方式匹配results->redirectAcceptPattern当且仅当匹配成功才会重定向
        /// </summary>
        Redirect = 2
    }
}
