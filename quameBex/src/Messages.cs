/// <summary>
/// Builds licence-expiry alert texts; "days" is used only for counts above one, so 1 gives "1 day".
/// </summary>
public class Messages
{
    public static string Alert_DemoDaysToExpire(int daysCount)
    {
        return string.Format("quameBex will expire in {0} {1}.", daysCount, daysCount > 1 ? "days" : "day");
    }

    public static string Alert_DemoExpired()
    {
        return "quameBex has expired and deactivated. Please submit a valid License Key file.";
    }
}
