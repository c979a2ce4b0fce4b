namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Explicit, non-contiguous codes; 34 and 36 through 41 are unused here, so existing values
    /// must stay unchanged.
    /// </summary>
    public enum PermissionActionType
    {
        ChangeDateorTime = 29,   //Added for change time command [Date 11-Oct-07]
        ChangeUserPasscode = 30,  //Added for change userpasscode [Date 11-Oct-07]
        AddorModifyUser = 31,    //Added for Add user command [Date 26-Dec-07]
        DeleteUser = 32,          //Added for Delete user command [Date 26-Dec-07]
        ChangeSked = 33,          //Added for Change Sked Command [Date 26-Dec-07]
        ExtendClosingWindow = 35, //Added for extend closing command [Date 7-Jan-08]
        GetHistory = 42,         //Added for get history command [Date 7-Jan-08]
    }
}
