/*
 * Counts for one conversion run named by Name; nothing here checks that the success, lock and
 * failure counts add up to TotalCount.
 */
namespace BelbeRio.Model
{
    public class ConvertLogModel
    {
        public string Name { get; set; } // 日志标识
        public int TotalCount { get; set; } // 总数量
        public int SuccessCount { get; set; } // 成功数量
        public int LockCount { get; set; } // 锁定数量
        public int FailureCount { get; set; } // 失败数量
    }
}
