namespace UnityTemplateProjects.LootboxMechanic.Data
{
    /// <summary>
    /// What a prize gives: coins to the bank, an engine part, a wheel or a body part.
    /// </summary>
    public enum PrizeType
    {
        Coins,
        Engine,
        Wheel,
        BodyPart
    }

    public enum BoxType
    {
        Small,
        Medium,
        Big
    }
}
