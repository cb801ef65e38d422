using System.Text;

namespace Selvaren.Model
{
    /// <summary>
    /// This protocol is used to change the scale settings. The information is sent to the scale by the main controller. The action to be performed depends on the type of action command '#' and '*'. '*' is used for setting and saving permanent information and '#' for setting temporary information. Values must be in range specified in service manual.
    /// </summary>
    public class netSystemSetting
    {
        private string gorfehName;
        private int workstationNumber;
        private bool autoLogin;
        private bool beep;
        private bool tax;
        private byte taxAmount;
        private bool autoManualInvoiceReset;
        private byte currency;
        /// <summary>
        /// Format string for sending to scale.
        /// </summary>
        public string GetCommandString()
        {
            var sb = new StringBuilder();

			// Builds "~$#g" followed by ";key:value" pairs; bool values print as "True"/"False"
			// and Currency as its number.
			sb.AppendFormat("~$#{0}", 'g');

			// GorfehName is written as is, so a ';' or ':' in it would break the key/value layout.
			sb.AppendFormat(";i_gorfeh:{0}", GorfehName);
			sb.AppendFormat(";i_id_gorfeh:{0}", WorkstationNumber);
			sb.AppendFormat(";u_autologin:{0}", AutoLogin);
			sb.AppendFormat(";i_beep:{0}", Beep);
			sb.AppendFormat(";i_tax:{0}", Tax);
			sb.AppendFormat(";f_tax_amount:{0}", TaxAmount);
			sb.AppendFormat(";i_auto_m_invoice_resetr:{0}", AutoManualInvoiceReset);
			sb.AppendFormat(";b_currency:{0}", Currency);
			return sb.ToString();
        }

        /// <summary>
        /// Scale work station name.
        /// </summary>
        public string GorfehName
        {
            get { return gorfehName; }
            set { gorfehName = value; }
        }


        /// <summary>
        /// Scale work station number.
        /// </summary>
        public int WorkstationNumber
        {
            get { return workstationNumber; }
            set { workstationNumber = value; }
        }

        /// <summary>
        /// Active or Deactivate automatic login
        /// </summary>
        public bool AutoLogin
        {
            get { return autoLogin; }
            set { autoLogin = value; }
        }

        /// <summary>
        /// [true | false]. Active or Deactivate Beep
        /// </summary>
        public bool Beep
        {
            get { return beep; }
            set { beep = value; }
        }

        /// <summary>
        /// [true | false]. is calculated or not to  invoice
        /// </summary>
        public bool Tax
        {
            get { return tax; }
            set { tax = value; }
        }

        /// <summary>
        /// Sets the percentage invoice, Minimum=0, Maximum=100.
        /// </summary>
        public byte TaxAmount
        {
            // No range check here; values above 100 are sent unchanged.
            get { return taxAmount; }
            set { taxAmount = value; }
        }

        /// <summary>
        /// [true | false]. Automatic or manually delete the receiving number
        /// </summary>
        public bool AutoManualInvoiceReset
        {
            get { return autoManualInvoiceReset; }
            set { autoManualInvoiceReset = value; }
        }

        /// <summary>
        /// [1 = Euro | 2 = Dollar | 4 = IRR | 8 = RIAL | 16 = TOMAN].
        /// </summary>
        public byte Currency
        {
            get { return currency; }
            set { currency= value; }
        }


    }

}
