namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents
{
    public class ServerSentEvent
    {
        /// <summary>
        /// constructor with different types
        /// </summary>
        protected ServerSentEvent(int? type, object data)
        {
            this.type = type;
            this.data = data;
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public ServerSentEvent() { }

        /// <summary>
        /// Nullable, so a missing type is distinct from any number. -1 marks a ping.
        /// </summary>
        public int? type { get; set; }

        public object data { get; set; }
    }
}
