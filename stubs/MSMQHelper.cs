// Stand-in for the MSMQ private queue that MSMQHelper wraps; MSMQ is not on this machine.
// A queue is the folder MSMQ/<queue name> in the temp folder, and a message is one file in it,
// named by its send time so that the names sort in send order: the label on the first line,
// the body after it.
using System;
using System.IO;

namespace dalveLix.CommonLibs
{
    /// <summary>
    /// One message queue, by name.
    /// </summary>
    public class MSMQHelper
    {
        private string queuePath;

        /// <summary>
        /// Opens the queue, creating it when missing.
        /// </summary>
        public MSMQHelper(string queueName)
        {
            this.queuePath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MSMQ", queueName)).FullName;
        }

        /// <summary>
        /// Adds one message to the queue.
        /// </summary>
        public void Send(string label, string body)
        {
            long stamp = DateTime.UtcNow.Ticks;
            string file;
            while (File.Exists(file = Path.Combine(this.queuePath, stamp.ToString("D19") + ".msg")))
                stamp++;
            File.WriteAllText(file, label + Environment.NewLine + body);
        }

        /// <summary>
        /// Removes every message of the queue.
        /// </summary>
        public void Clear()
        {
            foreach (string file in Directory.GetFiles(this.queuePath))
                File.Delete(file);
        }
    }
}
