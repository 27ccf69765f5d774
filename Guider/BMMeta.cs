using System;
namespace Guider
{
    /// <summary>
    /// 保存的 .sh 文件中的一个部件
    /// </summary>
    [Serializable]
    struct BMMeta : IMeta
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
        /// 动作电流
        /// </summary>
        public string Ii;
        /// <summary>
        /// Saved with the other fields so a restored curve can come back already selected; the
        /// value is the curve's DataFormat.Status at save time.
        /// </summary>
        public DataFormat.Status CurrentStatus;
    }
}
