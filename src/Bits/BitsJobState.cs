/*
 * Lists the states a transfer job can be in, including not found.
 */
namespace QuadaRo.Update.Bits
{
    public enum BitsJobState
    {
        Notfound,
        Active,
        Transferred,
        Finalized,
        Suspended,
        Error
    }
}
