namespace Assets.Scripts.Enumerations
{
    /// <summary>
    /// Flat view on the phone, or the headset's stereo view.
    /// </summary>
    public enum ViewMode
    {
        ViewMode_Mono,
        ViewMode_Stereo
    }
}
