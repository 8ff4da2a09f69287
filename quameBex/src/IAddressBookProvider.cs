/// <summary>
/// Summary description for IAddressBookProvider
/// </summary>
public interface IAddressBookProvider
{
    void Add(string address);
    void Remove(string address);
    string[] Find(string filter);
    string FindOne(string filter);
    void AcceptChanges();
}
