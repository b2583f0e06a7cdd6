namespace DailyReward
{
    /// <summary>
    /// состояние награды текущего дня; NotRecived is the value stored by default
    /// </summary>
    public enum DailyRewardState
    {
        NotRecived = 0,
        Received,
        ReceivedX2,
        End
    }
}
