namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 系统设置编码（TP_MST_SystemSetting.SettingCode）
        /// </summary>
        public static class SettingType
        {
            /// <summary>
            /// 半检修改天数
            /// </summary>
            public const string SemiCheckUpdateDays = "S_PM_002";

            /// <summary>
            /// 半检撤销天数
            /// </summary>
            public const string SemiCheckCancelUpdateDays = "S_PM_003";

            /// <summary>
            /// 特殊修补修改天数
            /// </summary>
            public const string SpecialRepairUpdateDays = "S_PM_004";

            /// <summary>
            /// 特殊修补撤销天数
            /// </summary>
            public const string SpecialRepairCancelUpdateDays = "S_PM_005";

            /// <summary>
            /// 复检修改天数
            /// </summary>
            public const string ReSemiCheckUpdateDays = "S_PM_006";

            /// <summary>
            /// 复检撤销天数
            /// </summary>
            public const string ReSemiCheckCancelUpdateDays = "S_PM_007";

            /// <summary>
            /// 报废修改天数
            /// </summary>
            public const string ScrapUpdateDays = "S_PM_008";

            /// <summary>
            /// 报废撤销天数
            /// </summary>
            public const string ScrapCancelUpdateDays = "S_PM_009";

            /// <summary>
            /// 成品撤销天数
            /// </summary>
            public const string FinishCanccelTimes = "S_PM_010";

            /// <summary>
            /// 入窑超时允许撤销交接天数
            /// </summary>
            public const string KilnTimeoutAllowRevokeDeliver = "S_PM_011";

            /// <summary>
            /// 进销存系统撤销天数
            /// </summary>
            public const string InvoicingSystemCancelDaysLimit = "S_PM_012";

            /// <summary>
            /// 交坯限制周期（调用处按数值取用）
            /// </summary>
            public const int DeliverLimitCycle = 1;
        }
    }
}
