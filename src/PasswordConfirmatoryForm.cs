/*
 * Keeps a list of salted SHA-256 password hashes in a text file next to the executable, and asks
 * for the password a second time whenever one not yet in the list is used. When the dialog closes
 * with OK, OnClosing hashes the entered text with the file's salt and looks for that hash in the
 * list. A match lets the form close at once. Otherwise a second PasswordForm is shown; if both
 * entries agree, the new hash is added and the whole list is rewritten in random order. The file's
 * first line is the salt in hex, and each later line is one hash.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace SecureMemorandum
{
    /// <summary>
    /// PasswordConfirmatoryForm の概要の説明です。
    /// </summary>
    public class PasswordConfirmatoryForm : PasswordForm
    {
        /// <summary>
        /// パスワードリストのファイル名
        /// </summary>
        private const string PASSWORD_LIST_FILE_NAME = "Password.dat";

        /// <summary>
        /// ソルトの長さ
        /// </summary>
        private const int SALT_LENGTH = 128;

        /// <summary>
        /// パスワードリストの初期容量 (ダミーパスワードの想定数)
        /// </summary>
        private const int MAX_NUM_DUMMY = 1000;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 使用されているすべてのリソースをクリーンアップします。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only an explicit Dispose call releases the designer components; the base class is
            // always called afterwards.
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
            this.SuspendLayout();
            // 
            // PasswordConfirmatoryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(594, 123);
            this.Name = "PasswordConfirmatoryForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PasswordConfirmatoryForm()
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent();
        }

        /// <summary>
        /// 暗号論的乱数で 0 以上 maxExclusive 未満の整数を返す
        /// </summary>
        private static int NextRandom(RandomNumberGenerator rng, int maxExclusive)
        {
            byte[] buffer = new byte[4];
            // Rejection sampling keeps the modulo unbiased. For maxExclusive = 3, uint.MaxValue %
            // 3 is 0, so only the single value uint.MaxValue is redrawn, and the remaining
            // 4294967295 values split evenly over 0, 1 and 2. maxExclusive must be at least 1.
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxExclusive);
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % (uint)maxExclusive);
        }

        /// <summary>
        /// フォームの終了処理
        /// </summary>
        /// <param name="e">イベントパラメータ</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The base handlers run first, so this code acts only if they left the close
            // uncancelled and the result is OK.
            base.OnClosing (e);

            if (e.Cancel == false && base.DialogResult == DialogResult.OK)
            {
                // SHA256オブジェクトを生成
                SHA256 sha256 = new SHA256Managed();

                // パスワードリストファイルが既にあるか
                bool existsFlag = false;
                // ソルト文字列
                string saltString = null;
                // パスワード文字列(ソルト有り)
                string passwordString = null;
                // ソルトのバイト配列
                byte[] salt = new byte[SALT_LENGTH/8];
                // パスワードテキストのバイト配列
                byte[] passwordByteArray = Encoding.UTF8.GetBytes(textBoxPassword.Text);

                // パスワードソルトとパスワードテキストのバイト配列のサイズの和の配列
                byte[] passwordSaltByteArray = new byte[salt.Length + passwordByteArray.Length];
                // パスワード文字列のハッシュを格納しておくリスト
                List<string> passwordList = new List<string>(MAX_NUM_DUMMY);
                // パスワードリストのカウント
                int cntPasswordList = 0;

                // The list file sits in the application's startup folder, so every user of this
                // installation shares one salt and one hash list.
                string passwordListFileName = Application.StartupPath + "\\" + PASSWORD_LIST_FILE_NAME;

                if (File.Exists(passwordListFileName))
                {
                    // リストファイルがありパスワードが含まれているか？
                    using ( StreamReader sr = new StreamReader(passwordListFileName, Encoding.UTF8) )
                    {
                        saltString = sr.ReadLine();
                        // A missing or empty first line counts as no list, so a new salt is
                        // generated later and the file is overwritten.
                        if (saltString != null && saltString != "")
                        {
                            existsFlag = true;
                            for (int i = 0; i < salt.Length; i++)
                            {
                                // Each salt byte is parsed from two hex characters, so the 16-byte
                                // salt reads the first 32 characters of the line.
                                salt[i] = byte.Parse(saltString.Substring(i*2,2),System.Globalization.NumberStyles.HexNumber);
                            }
                            salt.CopyTo(passwordSaltByteArray,0);
                            passwordByteArray.CopyTo(passwordSaltByteArray, salt.Length);
                            // The hash is taken over the salt bytes followed by the UTF-8 password
                            // bytes. BitConverter writes upper-case hex with dashes, which are
                            // stripped to give 64 characters, the same form that is written to the
                            // file.
                            passwordString = BitConverter.ToString(sha256.ComputeHash(passwordSaltByteArray)).Replace("-","");

                            string tmpPasswordString;
                            while ((tmpPasswordString = sr.ReadLine()) != null)
                            {
                                // The comparison is an exact string match against each stored
                                // line, so a known password closes the form without confirmation.
                                if ( tmpPasswordString == passwordString)
                                {
                                    // 登録済みのパスワードなので確認なしで終了
                                    return;
                                }
                            }
                        }
                    }
                }


                // 確認用のパスワード画面の用意
                using (PasswordForm confirmativeForm = new PasswordForm())
                {
                    // 確認用パスワード画面への表示
                    confirmativeForm.Message = "はじめて使用するパスワードです。確認のためにもう一度入力してください。";

                    // If the confirmation dialog is not accepted, the close is cancelled and the
                    // first password stays selected for editing.
                    if (confirmativeForm.ShowDialog() == DialogResult.OK)
                    {
                        // 入力した文字列を比較し、同じならソルトとパスワード文字列をファイルに書き出す
                        if (Password == confirmativeForm.Password)
                        {
                            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

                            // The file is read a second time to collect all stored hashes. The
                            // salt and hash from the first pass are reused, so the new hash
                            // matches the stored salt.
                            if (existsFlag == true)
                            {
                                //パスワードファイルには、先頭にソルト文字列の行を持っており、2行目以降にパスワード文字列を持っている
                                using ( StreamReader sr = new StreamReader(passwordListFileName, Encoding.UTF8) )
                                {
                                    saltString = sr.ReadLine();
                                    string tmpPasswordString;
                                    while ((tmpPasswordString = sr.ReadLine()) != null)
                                    {
                                        passwordList.Add(tmpPasswordString);
                                        cntPasswordList++;
                                    }
                                }
                            }
                            else
                            {
                                //新規のソルトを生成し、パスワード文字列をハッシュ値にする
                                rng.GetBytes(salt);

                                // The new salt is stored as upper-case hex on the first line, and
                                // the new hash is made with it in the same way as in the lookup
                                // above.
                                saltString = BitConverter.ToString(salt).Replace("-","");
                                salt.CopyTo(passwordSaltByteArray,0);
                                passwordByteArray.CopyTo(passwordSaltByteArray, salt.Length);
                                passwordString = BitConverter.ToString(sha256.ComputeHash(passwordSaltByteArray)).Replace("-","");
                            }

                            // 新規パスワードのハッシュ値をリストに保存し、リストのカウントを増やす
                            passwordList.Add(passwordString);
                            cntPasswordList++;

                            // パスワードの順序をランダムに入れ替えて、ハッシュファイルに上書きで書き込む
                            using (StreamWriter sw = new StreamWriter(passwordListFileName, false, Encoding.UTF8))
                            {
                                // 先頭行にソルト文字列を書き込んでおく
                                sw.WriteLine(saltString);
                                // 2行目以降に、パスワード文字列を別々にして置く
                                for (int i = cntPasswordList; i > 0; i--)
                                {
                                    // A shuffle done while writing: a random live slot j below i
                                    // is written out, then refilled with the last live entry, i-1.
                                    // With entries A, B, C and j = 0 on the first pass, A is
                                    // written and the list becomes C, B for the next pass.
                                    int j = NextRandom(rng, i);
                                    sw.WriteLine(passwordList[j]);
                                    passwordList[j] = passwordList[i-1];
                                }
                            }
                        }
                        else
                        {
                            // When the two entries differ, the close is cancelled and the original
                            // text is selected, so the user can type the password again.
                            MessageBox.Show("先に入力したパスワードと一致しません。");
                            e.Cancel = true;
                            textBoxPassword.SelectAll();
                            return;
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                        textBoxPassword.SelectAll();
                    }
                }
            }
        }
    }
}
