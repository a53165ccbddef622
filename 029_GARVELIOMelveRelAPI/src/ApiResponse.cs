/*
 * Wraps every openApi reply as a code, a message and a payload. Success always sets Code to 1000,
 * while Error takes the caller's code and leaves Data at its default.
 */
namespace GARVELIO.MelveRel.API
{
    /// <summary>
    /// openApi 接口的统一返回：Code 1000 为成功，其余为 ErrorCode / APIResponseCode 中的错误码或 500。
    /// </summary>
    public class ApiResponse<T>
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }

        public static ApiResponse<T> Success(T data, string message = "success")
        {
            return new ApiResponse<T> { Code = 1000, Message = message, Data = data };
        }

        public static ApiResponse<T> Error(string message, int code)
        {
            // Data is left as default(T), so a failed ApiResponse<bool> carries false and a failed
            // ApiResponse<DataModel> carries null.
            return new ApiResponse<T> { Code = code, Message = message };
        }
    }

    /// <summary>
    /// 需求相关接口的错误码，取值与 Dto.ErrorCode 中的同义常量一致。
    /// </summary>
    public enum APIResponseCode
    {
        /// <summary>
        /// These values share the int space of Code with 1000 for success and 500 for server
        /// errors, so none of them may be 1000.
        /// </summary>
        模型不在项目中 = 1001,
        模型不存在 = 2000,
        此文件为空 = 2006,
        公文段落不存在 = 2007,
        请打开包 = 2008,
        模型不存在需求控制号 = 2009,
        当前打开模型不是需求 = 2010,
    }
}
