namespace UI
{
    /// <summary>
    /// How a map event is drawn: at default scale, or at boss scale.
    /// </summary>
    public enum EventStyle
    {
        Default,
        BossEvent
    }
}
