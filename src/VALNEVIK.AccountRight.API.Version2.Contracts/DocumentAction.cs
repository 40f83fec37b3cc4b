namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum DocumentAction
    {
        Print,
        Email,
        PrintMark,
        EmailMark
    }
}
