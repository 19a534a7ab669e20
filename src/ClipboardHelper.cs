using System.Threading;
using System.Windows;
using Action = System.Action;

namespace Clippy
{
    /// <summary>
    /// Helper class to retry clipboard operations in case of synchronization issues.
    /// </summary>
    public static class ClipboardHelper
    {
        #region Methods: Public

        /// <summary>
        /// Gets the <see cref="System.Windows.IDataObject"/> in the clipboard.
        /// </summary>
        /// <returns> The stored data if successful, otherwise <c>null</c> .</returns>
        public static IDataObject GetDataObject()
        {
            // If all attempts fail this throws rather than returning null, despite the documented
            // return value.
            return Retry(() => System.Windows.Clipboard.GetDataObject());
        }

        /// <summary>
        /// Places nonpersistent data on the clipboard.
        /// </summary>
        /// <param name="poDataObject">The public IDataObject to place on the clipboard.</param>
        public static void SetDataObject(IDataObject poDataObject)
        {
            Retry(() => System.Windows.Clipboard.SetDataObject(poDataObject));
        }

        /// <summary>
        /// Indicates whether there is data in the Clipboard that can be converted to the specified format.
        /// </summary>
        /// <param name="peFormat">One of the System.Windows.TextDataFormat values.</param>
        public static bool ContainsText(TextDataFormat peFormat)
        {
            return Retry(() => System.Windows.Clipboard.ContainsText(peFormat));
        }

        /// <summary>
        /// Retrieves text data from the System.Windows.Clipboard service in the specified text format.
        /// </summary>
        /// <returns>The clipboard text.</returns>
        /// <param name="peFormat">One of the System.Windows.TextFormat values.</param>
        public static string GetText(TextDataFormat peFormat)
        {
            return Retry(() => System.Windows.Clipboard.GetText(peFormat));
        }

        /// <summary>
        /// Places text on the Clipboard.
        /// </summary>
        /// <param name="psText">The text to write to the clipboard.</param>
        public static void SetClipboardText(string psText)
        {
            if (psText == null)
                throw new System.Exception("Why would we want to place null text into the clipboard?");

            Retry(() => System.Windows.Clipboard.SetText(psText));
        }


        #endregion Methods: Public

        #region Methods: Private

        /// <summary>
        /// If the action fails due to synchronization issues, it is tried again. First immediately after failure and a second time after a short delay.
        /// Should the action fail again after these measures, the exception is thrown and not handled.
        /// </summary>
        /// <remarks>Adapted from http://stackoverflow.com/a/12348999/1808392. </remarks>
        /// <param name="pfAction">The action, the system tries.</param>
        private static void Retry(Action pfAction)
        {
            // Wraps the void action as a function returning a dummy 0 so both overloads share one
            // retry loop.
            Retry(() =>
            {
                pfAction.Invoke();
                return 0;
            });
        }

        /// <summary>
        /// Makes three attempts in total: the first try, an immediate retry, then one more after a
        /// 250 ms pause. The third failure is rethrown to the caller. Any exception type is
        /// retried, not only clipboard lock contention.
        /// </summary>
        private static TReturn Retry<TReturn>(System.Func<TReturn> pfAction)
        {
            int numTries = 0;

            while (true)
            {
                try
                {
                    return pfAction.Invoke();
                }
                catch
                {
                    numTries++;

                    if (numTries == 1)
                        continue;

                    if (numTries == 2)
                    {
                        // Blocks the calling thread, normally the UI thread, for 250 ms so
                        // whichever process holds the clipboard can release it.
                        Thread.Sleep(250);
                        continue;
                    }

                    // A bare throw keeps the original stack trace of the last failure.
                    throw;
                }
            }
        }

        #endregion Methods: Private
    }
}
