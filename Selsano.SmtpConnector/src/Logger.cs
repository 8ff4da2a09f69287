/// <summary>
/// Stand-in for the SMTP connector's native logger, which is not part of this code; CCampaignManager
/// only holds a pointer to it.
/// </summary>
internal struct Logger
{
}
