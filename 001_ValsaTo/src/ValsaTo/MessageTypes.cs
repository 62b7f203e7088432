namespace ValsaTo
{
    // The vTypeMessage codes of RootPage.showAppMessage2 under the names some pages use; the
    // values are the ones of DalroNo.PrgConstants (0 information, 1 error).
    public static class _Message
    {
        public const int MessageIsInfo = DalroNo.PrgConstants.MessageInfomation;
        public const int MessageIsError = DalroNo.PrgConstants.MessageError;
    }

    public static class AppMessageTypes
    {
        public const int Success = DalroNo.PrgConstants.MessageInfomation;
        public const int Error = DalroNo.PrgConstants.MessageError;
    }
}
