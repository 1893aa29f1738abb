namespace CalleVan
{
    /// <summary>
    /// The effect state of one key.
    /// </summary>
    public enum LedEffects
    {
        None,
        Constant,
        Blink,
        Breathe,
        SingleClick,
        Laser,
        Explode,
        Rainbow,
        Music
    }
}
