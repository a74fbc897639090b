/*
 * Plain holder for two timestamps and an array of contract entries.
 */
namespace Farm.Code
{
    public class DataFromFirebase
    {
        public long NextContractTime;
        public long NextDayTime;
        public ContractData[] ContractData;
    }
}
