using System;
namespace Guider
{
    /// <summary>
    /// 保存的 .sh 文件中的一个部件
    /// </summary>
    [Serializable]
    struct MCCB_BMA_EMMeta : IMeta
    {
        /// <summary>
        /// 形状标识，自动赋值
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 曲线名称，自动赋值
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 曲线别称：用户定制，自动赋值
        /// </summary>
        public string Alias { get; set; }
        /// <summary>
        /// 额定电流
        /// </summary>
        public string In;
        /// <summary>
        /// 长延时动作电流
        /// </summary>
        public string Ir;
        /// <summary>
        /// 长延时动作时间
        /// </summary>
        public string Tr;
        /// <summary>
        /// 短延时动作电流
        /// </summary>
        public string Isd;
        /// <summary>
        /// 短延时动作时间
        /// </summary>
        public string Tsd;
        /// <summary>
        /// 瞬时动作电流
        /// </summary>
        public string Ii;
        public DataFormat.Status CurrentStatus;
    }
}
