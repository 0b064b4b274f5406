namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 提示信息
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// {0}：对象，{1}：操作
        /// </summary>
        public const string MSG_CMN_W001 = "{0}{1}失败。";

        /// <summary>
        /// {0}：原因
        /// </summary>
        public const string MSG_CMN_W007 = "{0}，请确认。";

        /// <summary>
        /// {0}：编码，{1}：项目名称
        /// </summary>
        public const string MSG_CMN_W019 = "{1}[{0}]不存在。";

        /// <summary>
        /// {0}：生产工号
        /// </summary>
        public const string MSG_PM_W005 = "生产工号[{0}]没有关联在职的员工。";

        /// <summary>
        /// {0}：生产工号
        /// </summary>
        public const string MSG_PM_W006 = "生产工号[{0}]不是本工序的生产工号。";

        /// <summary>
        /// 半检修改期限（S_PM_002）。{0}：数据日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_S_PM_002 = "半检日期为{0}，修改期限为{1}天（截止{2}），已不能修改。";

        /// <summary>
        /// 半检撤销期限（S_PM_003）。{0}：数据日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_S_PM_003 = "半检日期为{0}，撤销期限为{1}天（截止{2}），已不能撤销。";

        /// <summary>
        /// 特殊修补修改期限（S_PM_004）。{0}：数据日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_S_PM_004 = "特殊修补日期为{0}，修改期限为{1}天（截止{2}），已不能修改。";

        /// <summary>
        /// 特殊修补撤销期限（S_PM_005）。{0}：数据日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_S_PM_005 = "特殊修补日期为{0}，撤销期限为{1}天（截止{2}），已不能撤销。";

        /// <summary>
        /// 复检修改期限（S_PM_006）。{0}：数据日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_S_PM_006 = "复检日期为{0}，修改期限为{1}天（截止{2}），已不能修改。";

        /// <summary>
        /// 复检撤销期限（S_PM_007）。{0}：数据日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_S_PM_007 = "复检日期为{0}，撤销期限为{1}天（截止{2}），已不能撤销。";

        /// <summary>
        /// 报废修改期限（S_PM_008）。{0}：数据日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_S_PM_008 = "报废日期为{0}，修改期限为{1}天（截止{2}），已不能修改。";

        /// <summary>
        /// 报废撤销期限（S_PM_009）。{0}：数据日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_S_PM_009 = "数据日期为{0}，撤销期限为{1}天（截止{2}），已不能撤销或修改。";

        /// <summary>
        /// 交坯限制周期（DeliverLimitCycle）。{0}：成型日期，{1}：天数，{2}：最后日期
        /// </summary>
        public const string MSG_PM_DeliverLimitCycle = "成型日期为{0}，交坯期限为{1}天（截止{2}），已不能交坯。";
    }
}
