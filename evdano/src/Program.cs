using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;


namespace evdano
{
	class Program
	{
		const string LOGIN_FILE = "login.xml";

		/// <summary>
		/// Resetam parola de administrator din fisierul login.xml
		/// </summary>
		/// <param name="args">Argumentele primite la linia de comanda</param>
		static void Main(string[] args)
		{
			string appName;

			if (args.Length == 0 || args[0].Trim()=="/?")
			{
				// nu avem parametri
				appName = Environment.GetCommandLineArgs()[0];
				int pathIndex = appName.LastIndexOf('\\');
				appName = appName.Substring(pathIndex + 1);

				Console.WriteLine("Soltalor reset password application version 1.0.0");
				Console.WriteLine("© soltalor.com - all rights reserved.");
				Console.WriteLine("Usage: {0} new_admin_pass",appName);
				Console.WriteLine("new_admin_pass must be minimum 6 chars long.");
				ExitApp();
			}
			else
			{
				// trebuie sa adaugam parola la admin
				if (args[0].Trim().Length < 6)
				{
					// parola e prea scurta
					Console.WriteLine("The password is too short. Try again.");
					ExitApp();
				}
				else
				{
					// verificam daca am login.xml
					if (!System.IO.File.Exists(LOGIN_FILE))
					{
						Console.WriteLine("Cannot find login.xml file. Password not changed.\nError: file not found");
						ExitApp();
					}
					else
					{
						// avem login.xml
						// incarcam fisierul:
						XmlDocument loginFile;
						try
						{
							loginFile = new XmlDocument();
							loginFile.Load(LOGIN_FILE);
						}
						catch (Exception ex)
						{
							// nu l-am putut incarca
							Console.WriteLine("Cannot load login.xml. Invalid xml format or acces denied. Password not changed.\nError: invalid file");
							ExitApp();
							return;
						}
						// am putut sa-l incarcam
						// cautam nodul de admin:
						XmlNode administratorNode = loginFile.SelectSingleNode("//login[@role='admin']");
						if (administratorNode == null)
						{
							// n-avem nod de admin
							Console.WriteLine("Cannot find the administrator node in {0}. Password not changed.\nError: invalid xml content", LOGIN_FILE);
							ExitApp();
						}
						else
						{
							// avem nodul de admin
							// adaugam parola de admin
							Console.WriteLine("xml parsed succesfuly. Reseting password...");
							try
							{
								if (administratorNode.Attributes["pass"] == null)
								{
									XmlAttribute passwordNode = loginFile.CreateAttribute("pass");
									administratorNode.Attributes.Append(passwordNode);
								}
								administratorNode.Attributes["pass"].Value = EncriptSHA(args[0].Trim());
							}
							catch (Exception ex)
							{
								// nu am adaugat parola
								Console.WriteLine("Cannot find/add password node to file. Invalid xml format or acces denied. Password not changed.\nError: invalid xml format");
								ExitApp();
								return;
							}
							// am adaugat parola
							// salvam login.xml
							try
							{
								loginFile.Save(LOGIN_FILE);
							}
							catch (Exception ex)
							{
								Console.WriteLine("Error saving file. Be shure that the file is not read only. I cannot write the new password.\nPassword not saved. \nError: error writing file login.xml");
								ExitApp();
								return;
							}

							// am salvat
							Console.WriteLine("Password changed succesfuly.");
							Console.WriteLine("new password: {0}",args[0]);
							ExitApp();
						}
					}
				}
			}
		}

		static private void ExitApp()
		{
			Console.WriteLine("\nPress any key to exit...");
			Console.ReadKey();
		}

		static private string EncriptSHA(string str)
		{
			byte[] buffer = Encoding.ASCII.GetBytes(str);
			SHA384 hashSHA384 = SHA384.Create();
			byte[] hash = hashSHA384.ComputeHash(buffer, 0, buffer.Length);
			for (int i = 0; i < hash.Length; i++)
			{
				int capat = hash[i];
				capat %= 60;
				capat += 65;
				hash[i] = (byte)capat;
			}
			return Encoding.ASCII.GetString(hash);
		}
	}
}
