/*
 * Sends Trace output into a Windows Forms TextBox. Write and WriteLine first indent the message by
 * the current trace indent, then use Invoke to run sendMessage on the text box's UI thread, which
 * appends the text and scrolls to it. If appending throws, the box is cleared, a notice line is
 * written and the message is appended again.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace RalraLin.BackupAgent.Gui
{
    public class TextBoxTraceListener : TraceListener
    {
        private const int MAX_LINES = 300;
        private SendMessage sendDelegate;
        private TextBox textBox;

        private TextBoxTraceListener() : base()
        {
            // Throwing here leaves the TextBox constructor as the only way to create a listener.
            throw new Exception("TextBoxTrace: Cannot use default constructor");
        }

        public TextBoxTraceListener(TextBox txtBox) :base() 
        {
            if (txtBox == null) 
                throw new Exception("TextBoxTrace: No target specified");

            this.textBox = txtBox;

           
            sendDelegate = new SendMessage(sendMessage);
        }

        private void sendMessage(string message) 
        {
            try
            {
                textBox.AppendText(message);
                textBox.ScrollToCaret();
            }
            catch
            {
                textBox.Clear();
                textBox.AppendText("<-- Maximum console text limit reached, clearing log -->" + System.Environment.NewLine);
                textBox.AppendText(message);
                textBox.ScrollToCaret();
            }
        }

        public override void Write(string message)
        {
            // The padded width is the indent plus the message length, so exactly the indent is
            // added: level 2 with size 4 turns "abc" into eight spaces followed by "abc".
            message = message.PadLeft(Trace.IndentLevel * Trace.IndentSize + message.Length, ' ');
            // Invoke blocks the tracing thread until the UI thread has appended the text.
            textBox.Invoke(sendDelegate, new object[] { message });
        }

        public override void WriteLine(string message)
        {
            message = message.PadLeft(Trace.IndentLevel * Trace.IndentSize + message.Length, ' ');
            textBox.Invoke(sendDelegate, new object[] { message + Environment.NewLine });
        }

        private delegate void SendMessage(string message);
    }
}
