/*
 * Builds a fixed-size, screen-centred modal dialog with a message label, a masked text box and OK
 * and Cancel buttons, and exposes the typed text and the label text as properties. Enter and Esc
 * reach the two buttons through AcceptButton and CancelButton, whose DialogResult values close the
 * form when it is shown with ShowDialog. The text box is protected so derived forms can read or
 * change it.
 */
using System.Windows.Forms;

namespace SecureMemorandum
{
    /// <summary>
    /// パスワードを入力するフォームです。
    /// </summary>
    public class PasswordForm : Form
    {
        /// <summary>
        /// メッセージのラベル
        /// </summary>
        private System.Windows.Forms.Label labelMessage;
        /// <summary>
        /// パスワードのテキストボックス
        /// </summary>
        protected System.Windows.Forms.TextBox textBoxPassword;
        /// <summary>
        /// OK ボタン
        /// </summary>
        private System.Windows.Forms.Button buttonOK;
        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用されているすべてのリソースをクリーンアップします。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Managed components are released only on an explicit Dispose call, not from
            // finalization.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows フォーム デザイナ生成コード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.labelMessage = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(570, 24);
            this.labelMessage.Text = "パスワードを入力してください。";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(12, 44);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(570, 19);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(396, 82);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(90, 27);
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(492, 82);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 27);
            this.buttonCancel.Text = "キャンセル";
            // 
            // PasswordForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(594, 123);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "パスワード";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PasswordForm()
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent();
        }

        /// <summary>
        /// 入力されたパスワード
        /// </summary>
        public string Password
        {
            // Returns the text exactly as typed; the '*' PasswordChar only masks what is
            // displayed.
            get { return textBoxPassword.Text; }
        }

        /// <summary>
        /// 表示するメッセージ
        /// </summary>
        public string Message
        {
            get { return labelMessage.Text; }
            // Lets a caller or derived form reuse the same dialog for a different prompt.
            set { labelMessage.Text = value; }
        }
    }
}
