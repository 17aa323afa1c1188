// The player's choices for the driver.
public static class DriverCustomizer
{
    public static string DriverBodyTexture
    {
        get { return PlayerPrefsWrapper.GetString("driver_body_texture", "standardbody"); }
    }
}
