namespace DalroNo
{
    /// <summary>
    /// An older name of PrgConstants for the theme colours.
    /// </summary>
    public static class ElvirenConstants
    {
        public static string GetMessageSelect(string msgKey)
        {
            return PrgConstants.GetMessageSelect(msgKey);
        }
    }
}
