/*
 * Keeps a single configuration object in application state, so every session and request reads the
 * same instance. The getter returns null when nothing is stored or the stored value is of another
 * type.
 */
using System.Configuration;
using System.Web;
using System.Net.Mail;
using System.Web.UI;
using System.Web.UI.WebControls;
using Selsano.IMDB.Client;
using Selsano.IMDB;

/// <summary>
/// Summary description for AdminOperations
/// </summary>
public static class AdminOperations
{
    public const string AdminDataTopicId = "SelsanoConfigurationData";

    public static SelsanoConfigurationInfo Configuration
    {
        get { return HttpContext.Current.Application[AdminDataTopicId] as SelsanoConfigurationInfo; }
        set { HttpContext.Current.Application[AdminDataTopicId] = value; }
    }
}
