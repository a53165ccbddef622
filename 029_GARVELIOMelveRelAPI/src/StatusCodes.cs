namespace GARVELIO.MelveRel.API
{
    /// <summary>
    /// Each value equals its HTTP status code, so a member cast to int can be used directly as a
    /// response status. Member names keep their mixed casing and spelling; renaming one breaks
    /// every reference by name. Values absent here, such as 409, cannot be expressed through this
    /// enum.
    /// </summary>
    internal enum StatusCodes
    {
        /// <summary>
        /// 請求成功。
        /// </summary>
        OK = 200,
        /// <summary>
        /// 已建立新的 resource。成功的 POST methed 最常見的回覆。
        /// </summary>
        CREATED = 201,
        /// <summary>
        /// 已收到請求，但尚未回應，通常會用在已接受處理請求但尚未完成的情形。
        /// </summary>
        Accepted = 202,
        /// <summary>
        /// 伺服器已經完成請求，但不需要回傳 body。
        /// </summary>
        NO_CONTENT = 204,
        /// <summary>
        /// 請求包含不正確的語法或無法被線路處理、無效的請求指令。
        /// </summary>
        INVALID_REQUEST = 400,
        /// <summary>
        /// 請求所要求的 response，需要使用者驗證。
        /// </summary>
        Unauthorized = 401,
        /// <summary>
        /// 伺服器了解請求，但已拒絕執行它，權限不足。
        /// </summary>
        Forbidden = 403,
        /// <summary>
        /// 伺服器找不到請求的資源。
        /// </summary>
        NOT_FOUND = 404,
        /// <summary>
        /// 服務無法提供請求的Request內容。
        /// </summary>
        Not_Acceptable = 406,
        /// <summary>
        /// 請求的資源在原本 server 的位置被刪除掉。
        /// </summary>
        Gone = 410,
        /// <summary>
        /// 伺服器已理解實體的內容類型，而且語法沒有錯誤，不過仍然無法遵循指示。比如說提交的 JSON 格式正確，但內容有誤。
        /// </summary>
        Unprocesable_entity = 422,
        /// <summary>
        /// 內部伺服器錯誤。
        /// </summary>
        INTERNAL_SERVER_ERROR = 500
    }
}
