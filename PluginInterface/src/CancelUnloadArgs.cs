/*
 * Carries the cancel flag and reason that a plugin's Unload method sets to refuse being unloaded.
 */
namespace PluginInterface
{
    public class CancelUnloadArgs
    {
        private bool cancel;
        private string reason;

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        public string Reason
        {
            get { return reason; }
            set { reason = value; }
        }

        /// <summary>
        /// Delegates to the bool constructor, so Cancel starts false and Reason null.
        /// </summary>
        public CancelUnloadArgs() : this(false) { }
        public CancelUnloadArgs(bool cancel)
        {
            this.cancel = cancel;
        }
    }
}
