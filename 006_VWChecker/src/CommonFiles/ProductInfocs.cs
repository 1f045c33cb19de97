namespace CommonFiles.ProductInfocs
{
    /// <summary>
    /// The applications that the plug-in editions name when they ask for their licence.
    /// </summary>
    public enum AppliactionName
    {
        Navisworks,
        Viewer_Mobile_2017,
        NavisworksMobile,
        VMNWExporter
    }

    /// <summary>
    /// The products that a licence is issued for.
    /// </summary>
    public enum ProductName
    {
        Mobile,
        Navisworks_Mobile_2017,
        VM2019
    }
}
