/*
 * Currency amount and type, as in curAdded. The constructor sets both.
 */
namespace ServerObjects
{
    public class currAddedObj
    {
        public int amount, currencyType;

        public currAddedObj(int iAmount, int iCurrencyType)
        {
            amount = iAmount;
            currencyType = iCurrencyType;
        }
    }
}
