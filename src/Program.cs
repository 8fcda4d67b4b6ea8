using System;
using System.Windows.Forms;

namespace SecureMemorandum
{
    /// <summary>
    /// アプリケーションの開始クラスです。
    /// </summary>
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// パスワードが受け入れられたら 0、そうでなければ 1 を返します。
        /// </summary>
        [STAThread]
        static int Main()
        {
            using (PasswordConfirmatoryForm form = new PasswordConfirmatoryForm())
            {
                return form.ShowDialog() == DialogResult.OK ? 0 : 1;
            }
        }
    }
}
