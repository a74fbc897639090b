namespace Core.Interface
{
    /// <summary>
    /// Spends and checks the player's money; GameManager implements it.
    /// </summary>
    public interface IPurchaseble
    {
        void Purchase(int price, MoneyType typeMoney, MoneySource source = MoneySource.Unknown);
        bool CheckMoney(int price, MoneyType typeMoney, bool showPopup = false);
        bool CheckMoney(Price price, bool showPopup = false);
    }
}
