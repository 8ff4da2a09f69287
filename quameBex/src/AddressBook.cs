using System.Collections;

/// <summary>
/// Summary description for AddressBook
/// </summary>
public class AddressBook
{
	private ArrayList providerList = new ArrayList();

	public AddressBook()
	{}

	public void AddProvider(IAddressBookProvider provider)
	{
		// Providers are stored in insertion order; null and duplicate providers are accepted
		// unchecked.
		providerList.Add(provider);
	}
}
