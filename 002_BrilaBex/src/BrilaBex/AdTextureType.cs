namespace BrilaBex {
    /// <summary>
    /// Which of a cross promo ad's two pictures is meant.
    /// </summary>
    public enum AdTextureType {
        Landscape,
        Portrait
    }
}
