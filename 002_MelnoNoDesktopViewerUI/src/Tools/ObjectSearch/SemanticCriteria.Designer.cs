using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.BasicRuntime.Semantic;
using System.Globalization;
using Shared.Semantic;

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectSearch
{
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class SemanticCriteria : System.Windows.Forms.UserControl
	{

        private SameMetadataList _meta;
        private ErrorProvider _errorProvider;

        public SemanticCriteria()
		{
			this.InitializeComponent();
		}

        public void SetErrorProvider(ErrorProvider errorProvider)
        {
            this._errorProvider = errorProvider;

            int diff = errorProvider.Icon.Width + this._textOperand.Bounds.Width - this._textOperand.ClientRectangle.Width;
            errorProvider.SetIconPadding(this._textOperand, -diff);
            errorProvider.SetIconAlignment(this._textOperand, ErrorIconAlignment.MiddleRight);

            this._textOperand.Validating += new CancelEventHandler(this.OnOperandTextValidating);
        }

        private void InsertNumberOperators()
        {
            this._comboOperator.Items.Clear();

            this._comboOperator.Items.Add(Resources.strOperatorEquals);
            this._comboOperator.Items.Add(Resources.strOperatorNotEquals);
            this._comboOperator.Items.Add(Resources.strOperatorGreater);
            this._comboOperator.Items.Add(Resources.strOperatorGreaterEquals);
            this._comboOperator.Items.Add(Resources.strOperatorLess);
            this._comboOperator.Items.Add(Resources.strOperatorLessEquals);

            this._comboOperator.SelectedIndex = 0;
        }

        private void InsertTextOperators()
        {
            this._comboOperator.Items.Clear();

            this._comboOperator.Items.Add(Resources.strOperatorContains);
            this._comboOperator.Items.Add(Resources.strOperatorEquals);
            this._comboOperator.Items.Add(Resources.strOperatorNotEquals);

            this._comboOperator.SelectedIndex = 0;
        }

        public QueryCriteria.Operator GetOperator()
        {
            string strOp = (string)this._comboOperator.SelectedItem;
            if (strOp == Resources.strOperatorEquals) return QueryCriteria.Operator.Equals;
            if (strOp == Resources.strOperatorNotEquals) return QueryCriteria.Operator.NotEquals;
            if (strOp == Resources.strOperatorContains) return QueryCriteria.Operator.Contains;
            if (strOp == Resources.strOperatorGreater) return QueryCriteria.Operator.Greater;
            if (strOp == Resources.strOperatorGreaterEquals) return QueryCriteria.Operator.GreaterEquals;
            if (strOp == Resources.strOperatorLessEquals) return QueryCriteria.Operator.LessEquals;
            if (strOp == Resources.strOperatorLess) return QueryCriteria.Operator.Less;
            return QueryCriteria.Operator.Equals;
        }

        internal void HighlightError(string message)
        {
            _textOperand.BackColor = Color.LightPink;

            if (_errorProvider != null)
            {
                this._errorProvider.SetError(this._textOperand, message);
            }
        }

        internal void ClearError()
        {
            _textOperand.BackColor = Color.White;

            if (_errorProvider != null)
            {
                this._errorProvider.SetError(this._textOperand, null);
            }
        }

        public object GetOperand()
        {
            if( string.IsNullOrEmpty( this._textOperand.Text)  || this._textOperand.Text.Equals(this._textOperand.Tag) )
            {
                return "";
            }
            if (this._textOperand.Text.Contains("\""))
            {
                throw new InvalidOperationException("May not contain '\"'");
            }

            if (this.GetOperator() == QueryCriteria.Operator.Contains)
            {
                string strText = this._textOperand.Text;
                strText = strText.Replace("*", "");
                return "*" + ( strText.Length == 0 ? "" : strText) + "*";
            }

            switch (this._meta.ValueType)
            {
                case SemanticValueType.Date:
                    DateTime date = Shared.Classes.Tools.DateTimeFromString(this._textOperand.Text, true);

                    this._textOperand.Text = date.ToShortDateString();

                    return string.Format("date('{0}')", date.ToString("yyyy-MM-dd"));
                case SemanticValueType.Year:
                    return int.Parse(this._textOperand.Text);
                case SemanticValueType.Text:

                    return this._textOperand.Text;
                case SemanticValueType.FileUrl:
                    return this._textOperand.Text;
                case SemanticValueType.Integer:
                    if (string.IsNullOrEmpty(this._textOperand.Text))
                    {
                        return (object)null;
                    }
                    return int.Parse(this._textOperand.Text);
                case SemanticValueType.Double:
                    string cultureSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                    if (cultureSep != "." && cultureSep != "," && System.Diagnostics.Debugger.IsAttached )
                    {
                        System.Diagnostics.Debugger.Break();
                    }

                    string textSep = (cultureSep == ",") ? "." : ",";


                    return double.Parse(this._textOperand.Text.Replace(textSep, cultureSep), System.Globalization.NumberStyles.Float).ToString(CultureInfo.InvariantCulture);
                case SemanticValueType.Unknown:
                    return this._textOperand.Text;
                case SemanticValueType.WebUrl:
                    throw new FormatException();
                default:
                    throw new FormatException();
            }
        }

        internal void SetContentToSelect(SameMetadataList m)
        {
            if (this._meta != null)
            {
                if (m.Name != this._meta.Name)
                {
                    ClearError();
                }
                else
                {
                    return; //Already put
                }
            }
            this._meta = m;

            switch (m.ValueType)
            {
                case SemanticValueType.Text:
                case SemanticValueType.FileUrl:
                    this._textOperand.Text = Resources.strWatermarkText;
                    InsertTextOperators();
                    break;
                case SemanticValueType.Year:
                    this._textOperand.Text = Resources.strWatermarkYear;
                    InsertNumberOperators();
                    break;
                case SemanticValueType.Integer:
                    this._textOperand.Text = Resources.strWatermarkNumber;
                    InsertNumberOperators();
                    break;
                case SemanticValueType.Double:
                    this._textOperand.Text = Resources.strWatermarkFloat;
                    InsertNumberOperators();
                    break;
                case SemanticValueType.Date:
                    this._textOperand.Text = Resources.strWatermarkDate;
                    InsertNumberOperators();
                    break;
            }
            this._textOperand.Tag = this._textOperand.Text;
            this._textOperand.ForeColor = Color.Gray;
        }

        private void OnOperandTextLeave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this._textOperand.Text))
            {
                this._textOperand.ForeColor = Color.Gray;
                this._textOperand.Text = (string)this._textOperand.Tag;
            }
        }

        private void OnOperandTextEnter(object sender, EventArgs e)
        {
            if (this._textOperand.ForeColor == Color.Gray)
            {
                this._textOperand.Text = "";
                this._textOperand.ForeColor = Color.Black;
            }
        }

        private void OnOperandTextValidating(object sender, CancelEventArgs e)
        {
            try
            {
                this.GetOperand();
                this._errorProvider.SetError(this._textOperand, null);
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                this._errorProvider.SetError(this._textOperand, ex.Message);
            }
        }

		#region Component Designer generated code
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private System.Windows.Forms.ComboBox _comboOperator;
		private System.Windows.Forms.TextBox _textOperand;
		private System.Windows.Forms.Panel panel1;
		private void InitializeComponent()
		{
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SemanticCriteria));
         this._comboOperator = new System.Windows.Forms.ComboBox();
         this._textOperand = new System.Windows.Forms.TextBox();
         this.panel1 = new System.Windows.Forms.Panel();
         this.panel1.SuspendLayout();
         this.SuspendLayout();
         // 
         // _comboOperator
         // 
         resources.ApplyResources(this._comboOperator, "_comboOperator");
         this._comboOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this._comboOperator.FormattingEnabled = true;
         this._comboOperator.Name = "_comboOperator";
         // 
         // _textOperand
         // 
         resources.ApplyResources(this._textOperand, "_textOperand");
         this._textOperand.Name = "_textOperand";
         this._textOperand.Enter += new System.EventHandler(this.OnOperandTextEnter);
         this._textOperand.Leave += new System.EventHandler(this.OnOperandTextLeave);
         // 
         // panel1
         // 
         this.panel1.Controls.Add(this._textOperand);
         resources.ApplyResources(this.panel1, "panel1");
         this.panel1.Name = "panel1";
         // 
         // SemanticCriteria
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.panel1);
         this.Controls.Add(this._comboOperator);
         this.Name = "SemanticCriteria";
         this.panel1.ResumeLayout(false);
         this.panel1.PerformLayout();
         this.ResumeLayout(false);

		}
		#endregion
	}
}
