namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// Stored StatusId values are 6 higher than these. GetPendingToSendTickets subtracts 6 when it
    /// reads them.
    /// </summary>
    public enum EnumTicketStatus
    {
        /// <summary>
        /// 已下达状态
        /// </summary>
        Created = 0,

        /// <summary>
        /// 用户已接受
        /// </summary>
        Accepted = 1,

        /// <summary>
        /// 用户已拒绝
        /// </summary>
        Declined = 2,

        /// <summary>
        /// 已撤消
        /// </summary>
        Canceled = 3,

        /// <summary>
        /// 未完成
        /// </summary>
        Incompleted = 4,

        /// <summary>
        /// 已完成
        /// </summary>
        Completed = 5,

        /// <summary>
        /// Sent Status
        /// </summary>
        Sent = 6
    }
}
