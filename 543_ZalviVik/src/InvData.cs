/*
 * Defines an internal class that holds no state and does nothing when constructed.
 */
namespace ZalviVik
{
    class InvData
    {
        public InvData()
        {
        }
    }
}
