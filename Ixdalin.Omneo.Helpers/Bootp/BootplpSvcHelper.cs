namespace Ixdalin.Omneo.Helpers.Bootp
{
    /// <summary>
    /// The state of which the bootp request is in.
    /// </summary>
    public enum BootpRequestState
    {
        /// <summary>
        /// Bootpleader has handled the bootp request.  It will not process
        /// the request through the lua engine.
        /// </summary>
        Handled = 0x00,

        /// <summary>
        /// Bootpleader discarded the bootp request because
        /// it was not responsible for handling this request.
        /// The other components in the Omneo Processing Server
        /// and Client Simulator will additionally not respond
        /// to the bootp request.
        /// </summary>
        Discarded = 0x01,

        /// <summary>
        /// An address has been assigned to the client and a reply has been sent.
        /// </summary>
        Successful = 0x02,

        /// <summary>
        /// No free address was left to assign to the client; no reply has been sent.
        /// </summary>
        NoMoreAddressesAvailable = 0x03,
    }
}
