using System.Collections.Generic;
using System.Text;

namespace Selvaren.Model
{
    /// <summary>
    /// Receipt printer settings, sent to the scale as a raw command like netSystemSetting.
    /// </summary>
    public class netPrinterSetting
    {
        public List<string> HeaderTitle { get; set; } = new List<string>();
        public List<string> FooterTitle { get; set; } = new List<string>();
        public byte ColorLevel { get; set; }
        public byte PrintCount { get; set; }

        /// <summary>
        /// Format string for sending to scale.
        /// </summary>
        public string GetCommandString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("~$#{0}", 'p');
            for (int i = 0; i < HeaderTitle.Count; i++)
                sb.AppendFormat(";s_header{0}:{1}", i + 1, HeaderTitle[i]);
            for (int i = 0; i < FooterTitle.Count; i++)
                sb.AppendFormat(";s_footer{0}:{1}", i + 1, FooterTitle[i]);
            sb.AppendFormat(";b_color_level:{0}", ColorLevel);
            sb.AppendFormat(";b_print_count:{0}", PrintCount);
            return sb.ToString();
        }
    }
}
