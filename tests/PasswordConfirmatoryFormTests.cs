/*
 * Drives PasswordConfirmatoryForm end to end by showing it modally and acting on each window that
 * opens from a timer that types, clicks or closes. Each test starts and ends with no list file, so
 * the file's contents after a run come only from that test. The assertions cover the prompts seen
 * in order, the dialog result, and a file made of a 32-hex-digit salt line followed by uppercase
 * hex SHA-256 hashes of the salt bytes joined with the UTF-8 password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using SecureMemorandum;
using Xunit;

public class PasswordConfirmatoryFormTests : IDisposable
{
    const string Ask = "パスワードを入力してください。";
    const string Retype = "はじめて使用するパスワードです。確認のためにもう一度入力してください。";
    const string Mismatch = "先に入力したパスワードと一致しません。";

    // Named exactly as PasswordConfirmatoryForm names it.
    static readonly string ListFile = Application.StartupPath + "\\Password.dat";

    /// <summary>
    /// xUnit builds a new instance per test, so this constructor and Dispose bracket every test;
    /// File.Delete does not throw when the file is absent.
    /// </summary>
    public PasswordConfirmatoryFormTests() { File.Delete(ListFile); }

    public void Dispose() { File.Delete(ListFile); }

    static Action<Form> Enter(string password)
    {
        return f =>
        {
            // Searches nested controls by name and takes the first match, so the top form must
            // contain a control named textBoxPassword, as PasswordForm does.
            f.Controls.Find("textBoxPassword", true)[0].Text = password;
            ((Button)f.AcceptButton).PerformClick();
        };
    }

    static readonly Action<Form> Cancel = f => ((Button)f.CancelButton).PerformClick();

    static readonly Action<Form> CloseMessage = f => f.Close();

    // Shows the dialog as Program.Main does. Each time the newest open form changes, its message is
    // recorded and the next step acts on it; past the last step, forms are closed so no test hangs.
    static List<string> Show(out DialogResult result, params Action<Form>[] steps)
    {
        var seen = new List<string>();
        Form last = null;
        int next = 0;
        using (var timer = new Timer { Interval = 100 })
        using (var form = new PasswordConfirmatoryForm())
        {
            timer.Tick += (s, e) =>
            {
                // The last entry in OpenForms is the most recently opened form, which is the one
                // accepting input.
                Form top = Application.OpenForms[Application.OpenForms.Count - 1];
                // A form already handled is skipped, so each window gets exactly one step however
                // many ticks pass while it stays open.
                if (top == last) return;
                last = top;
                seen.Add(top is PasswordForm p ? p.Message
                    : (string)top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(top));
                // BeginInvoke runs the step after this handler returns; once steps run out, every
                // further window is closed so ShowDialog cannot block forever.
                top.BeginInvoke(next < steps.Length ? steps[next++] : CloseMessage, top);
            };
            timer.Start();
            // The Windows Forms timer ticks through the message loop, so it keeps firing inside
            // the modal loop that ShowDialog runs.
            result = form.ShowDialog();
        }
        return seen;
    }

    static void Register(string password)
    {
        DialogResult result;
        // Seeing both the first prompt and the retype prompt shows the password was treated as
        // new.
        Assert.Equal(new[] { Ask, Retype }, Show(out result, Enter(password), Enter(password)));
        Assert.Equal(DialogResult.OK, result);
    }

    static string Hash(string saltHex, string password)
    {
        // Parses two hex digits per byte, so "0A1B" becomes bytes 0x0A and 0x1B.
        byte[] salt = Enumerable.Range(0, saltHex.Length / 2).Select(i => Convert.ToByte(saltHex.Substring(i * 2, 2), 16)).ToArray();
        using (var sha256 = SHA256.Create())
        {
            // BitConverter yields "AB-CD" style uppercase pairs; removing dashes gives 64 hex
            // digits for the 32-byte digest.
            return BitConverter.ToString(sha256.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(password)).ToArray())).Replace("-", "");
        }
    }

    static void AssertNewListOf(string password)
    {
        string[] lines = File.ReadAllLines(ListFile);
        Assert.Equal(2, lines.Length);
        // Thirty-two uppercase hex digits stand for a 16-byte salt.
        Assert.Matches("^[0-9A-F]{32}$", lines[0]);
        Assert.Equal(Hash(lines[0], password), lines[1]);
    }

    [Fact]
    public void FirstPasswordIsRetypedThenStoredAsSaltedHash()
    {
        Register("ひみつ pass");
        AssertNewListOf("ひみつ pass");
    }

    [Fact]
    public void KnownPasswordIsAcceptedWithoutRetype()
    {
        Register("secret");
        byte[] before = File.ReadAllBytes(ListFile);
        DialogResult result;
        Assert.Equal(new[] { Ask }, Show(out result, Enter("secret")));
        Assert.Equal(DialogResult.OK, result);
        // A known password must leave the file byte-for-byte unchanged.
        Assert.Equal(before, File.ReadAllBytes(ListFile));
    }

    [Fact]
    public void SecondNewPasswordJoinsListUnderSameSalt()
    {
        Register("first");
        string salt = File.ReadAllLines(ListFile)[0];
        Register("second");
        string[] lines = File.ReadAllLines(ListFile);
        Assert.Equal(salt, lines[0]);
        // Both sides are sorted because the test does not fix the order of hash lines.
        Assert.Equal(new[] { Hash(salt, "first"), Hash(salt, "second") }.OrderBy(h => h), lines.Skip(1).OrderBy(h => h));
    }

    [Fact]
    public void DifferentRetypeOrLeftPromptKeepsDialogOpenAndWritesNothing()
    {
        DialogResult result;
        List<string> seen = Show(out result,
            Enter("one"), Enter("two"), CloseMessage,
            Enter("one"), Cancel,
            Cancel);
        // A differing retype brings up the mismatch message; cancelling the retype returns to the
        // first prompt, and the final Cancel ends the dialog.
        Assert.Equal(new[] { Ask, Retype, Mismatch, Ask, Retype, Ask }, seen);
        Assert.Equal(DialogResult.Cancel, result);
        Assert.False(File.Exists(ListFile));
    }

    [Fact]
    public void CancelClosesWithCancelAndWritesNothing()
    {
        DialogResult result;
        Assert.Equal(new[] { Ask }, Show(out result, Cancel));
        Assert.Equal(DialogResult.Cancel, result);
        Assert.False(File.Exists(ListFile));
    }

    [Fact]
    public void EmptyFirstLineCountsAsNoList()
    {
        // The empty first line must be treated as no list, so registration writes a fresh salt and
        // exactly one hash, dropping the old line.
        File.WriteAllText(ListFile, "\nOLDHASH\n");
        Register("again");
        AssertNewListOf("again");
    }
}
