using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

using Selsano.IMDB.Client;
using Selsano.DirectoryServices;
using log4net;

namespace Selsano.IMDB.DataProviders
{
	/// <summary>
	/// Evaluates campaign and global FROM and TO filters and campaign activity. When filters are
	/// null or the needed filter type is absent, mail is allowed.
	/// </summary>
	internal static class FilterProcessor
	{
		#region public methods

		/// <summary>
		/// Determines if an email coming to $CampaignFrom is allowed to participate in the campaign using the filter defined (if defined) on the campaign 
		/// </summary>
		/// <param name="from">The sender email</param>
		/// <param name="ci">The campaign</param>
		/// <returns>true if the mail is valid , false otherwise</returns>
        /// <remarks>
        /// If the campaign has no filters or no FROM filter the user is allowed to participate, 
        /// otherwise the 'from' user is searched for in the items of the filter. 
        /// If found, the default action of the filter is reversed
        /// </remarks>
		public static bool AllowFromUser(string from, CampaignInfo ci, SelsanoConfigurationInfo config)
		{
			ILog logger = LogManager.GetLogger("FilterProcessor");
			logger.Debug("AllowFromUser was called");

			if (ci.Filters == null)
			{
				logger.WarnFormat("AllowFromUser: Campaign {0} filter is null - assuming that all users are allowed", ci.ID);
				return true;
			}

			FilterInfo fromFilter = null;

			//find the from filter
			foreach(FilterInfo filter in ci.Filters)
			{
				// Only the first FROM filter is used. Any later FROM filters in the collection are
				// ignored.
				if (filter.Type == FilterTypes.FromFilter)
				{
					fromFilter = filter;
					break;
				}
			}
            
			if (fromFilter == null)
			{
				logger.InfoFormat("AllowFromUser: No FROM filter was found on campaign {0} - assuming all users are allowed", ci.ID);
				return true;
			}

			//now go over the  items in the filter and return true or false accordingly
			return EvaluateFromFilter(from, fromFilter, config);
		}

		/// <summary>
		/// Determines if an email coming to $CampaignFrom is allowed to participate in any campaign using the global filter defined (if defined)
		/// </summary>
		/// <param name="from">The sender email</param>
		/// <returns>true if the mail is valid , false otherwise</returns>
		/// <remarks>
		/// If there are no global filters or no global FROM filter the user is allowed to participate, 
		/// otherwise the 'from' user is searched for in the items of the filter. 
		/// If found, the default action of the filter is reversed
		/// </remarks>
		public static bool AllowGlobalFromUser(string from, FilterInfo[] globalFilters, SelsanoConfigurationInfo config)
		{
			ILog logger = LogManager.GetLogger("FilterProcessor");
			logger.Debug("AllowGlobalFromUser was called");

			if (globalFilters == null)
			{
				logger.Warn("AllowGlobalFromUser: Global filters are null - assuming that all users are allowed");
				return true;
			}

			FilterInfo fromFilter = null;

			//find the from filter
			foreach(FilterInfo filter in globalFilters)
			{
				if(filter.Type == FilterTypes.FromFilter)
				{
					fromFilter = filter;
					break;
				}
			}
            
			if (fromFilter == null)
			{
				logger.Info("AllowGlobalFromUser: No global FROM filter was found - assuming all users are allowed");
				return true;
			}

			//now go over the  items in the filter and return true or false accordingly
			return EvaluateFromFilter(from, fromFilter, config);
		}

		/// <summary>
		/// Determines if the campaign is allowed to send the mail to the users specified by the 'to' array. 
		/// </summary>
		/// <param name="to">An array of receipients</param>
		/// <returns>true if the campaign is allowed to send the mail, false otherwise</returns>
		/// <remarks>
		/// First the TO filter is searched for in the filter collection of the campaign. If the filter does not exist, 
		/// the user is allowed to participate in the campaign otherwise the list of user emails is validated in the filter 
		/// as defined in the EvaluateToFilter function.
		/// </remarks>
		public static bool AllowToUser(string[] to, CampaignInfo ci)
		{
			ILog logger = LogManager.GetLogger("FilterProcessor");
			logger.Debug("AllowToUser was called");

			if (ci.Filters == null)
			{
				logger.WarnFormat("AllowToUser: Campaign {0} filter is null - assuming that all users are allowed", ci.ID);
				return true;
			}

			FilterInfo toFilter = null;

			//find the TO filter
			foreach(FilterInfo filter in ci.Filters)
			{
				// Only the first TO filter is used. Any later TO filters in the collection are
				// ignored.
				if (filter.Type == FilterTypes.ToFilter)
				{
					toFilter = filter;
					break;
				}
			}
            
			if (toFilter == null)
			{
				logger.InfoFormat("AllowToUser: No TO filter was found on campaign {0} - assuming all users are allowed", ci.ID);
				return true;
			}

			//now go over the  items in the filter and return true or false accordingly
			return EvaluateToFilter(to, toFilter);
		}

		public static bool AllowGlobalToUser(string[] to, FilterInfo[] globalFilters)
		{
			ILog logger = LogManager.GetLogger("FilterProcessor");
			logger.Debug("AllowGlobalToUser was called");

			if(globalFilters == null)
			{
				logger.Warn("AllowGlobalToUser: Global filters are null - assuming that all users are allowed");
				return true;
			}

			FilterInfo toFilter = null;

			//find the TO filter
			foreach(FilterInfo filter in globalFilters)
			{
				if(filter.Type == FilterTypes.ToFilter)
				{
					toFilter = filter;
					break;
				}
			}
            
			if(toFilter == null)
			{
				logger.Info("AllowGlobalToUser: No Global TO filter was found - assuming all users are allowed");
				return true;
			}

			//now go over the  items in the filter and return true or false accordingly
			return EvaluateToFilter(to, toFilter);
		}

		/// <summary>
		/// Checks if the current campaign is active
		/// </summary>
		/// <param name="ci">The current campaign</param>
		/// <returns>true if the current campaign is active, false otherwise</returns>
		/// <remarks>
		/// There are 4 states which might trigger returning false
		/// 1 - The campaign.Status property is suspended
		/// 2 - The campaign.MaxSends (if greater than 1) is smaller than Campaign.SentMails
		/// 3 - The Campaign.ActiveFrom (if not null) is greater then DateTime.Now
		/// 4 - The Campaign.ActiveUntil (if not null) is smaller then DateTime.Now
		/// </remarks>
		public static bool CampaignIsActive(CampaignInfo ci)
		{
			// A suspended campaign is inactive regardless of its send count or date window.
			if (ci.Status == CampaignStatuses.Closed)
			{
				return false;
			}

			// The send cap applies only when MaxSends is above 1, so 0 or 1 means no cap. The
			// check is strictly greater: with MaxSends 10, the campaign stays active at 10 sent
			// and stops at 11.
			if ((ci.MaxSends > 1) && (ci.SentMails > ci.MaxSends))
			{
				return false;
			}

			// The active window is compared with local time, taken once so that both bounds see
			// the same instant.
			DateTime now = DateTime.Now;
			if (ci.ActiveFrom > now)
			{
				return false;
			}

			if (ci.ActiveUntil < now)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Cleans the email address from all non-email related characters
		/// </summary>
		/// <param name="address">The email to clean</param>
		public static string CleanEmailAddres(string address)
		{
			string cleanAddress = address.Trim();

			int startLoc = cleanAddress.LastIndexOf("<");
			int endLoc = cleanAddress.LastIndexOf(">");
			if ((startLoc >= 0) && (endLoc > startLoc))
			{
				cleanAddress = cleanAddress.Substring(startLoc + 1, endLoc - startLoc - 1);
			}

			return cleanAddress;
		}
		#endregion public methods

		#region private methods

		private static string SQLEscape(string val)
		{
			string escaped = val.Replace(@"'", @"''");

			escaped = string.Format(@"'{0}'", escaped);

			return escaped;
		}

		#region FromUser Helper Methods

		private static bool EvaluateFromFilter(string from, FilterInfo filter, SelsanoConfigurationInfo config)
		{
			ILog logger = LogManager.GetLogger("FilterProcessor");
			logger.Debug("EvaluateFromFilter was called");

			// A missing or blank sender is denied even when the filter's default action is allow.
			if ((from == null) || (from.Trim() == ""))
			{
				logger.Error("EvaluateFromFilter: Sender eMail not found, aborting");
				return false;
			}

			//clean the email address to ensure we match only the email
			string sender = CleanEmailAddres(from);

			UserInfo uiPersonal;

			try
			{
                var domain = config.Domain;
                var domainUserName = config.DomainUserName;
                var domainPasswordName = config.DomainPassword;

                if (string.IsNullOrEmpty(domain))
                {
                    logger.Info("Domain not specified - using only custom filters");
                    // With no domain configured, the name is empty, so personal and group items
                    // can never match. Only email and customGrp items take effect.
                    uiPersonal = new UserInfo {email = string.Empty, name = string.Empty, groups = new Dictionary<string, string>()};
                }
                else
                {
                    // A domain without both credentials denies the sender instead of falling back
                    // to the custom filters.
                    if (string.IsNullOrEmpty(domainUserName) || string.IsNullOrEmpty(domainPasswordName))
                    {
                        logger.Error("EvaluateFromFilter: Domain parameters are not defined, aborting");
                        return false;
                    }

                    //look in active directory first
                    IDirectoryServices ds = new ActiveDirectoryServices(domain, domainUserName, domainPasswordName);
                    uiPersonal = ds.GetUserInfoByEmail(sender);
                }

				//look also in custom collection
				IDirectoryServices customDirectory = new CustomProviderDirectoryServices(string.Empty);
				UserInfo uiCustom = customDirectory.GetUserInfoByEmail(sender);

				//return on first sucess
				bool passedFilter = (filter.DefaultAction == DefaultActions.Allow);

				CaseInsensitiveComparer comparer = new CaseInsensitiveComparer();
				foreach (FilterItem item in filter.Items)
				{
					bool matched = false;
					switch (item.Type)
					{
						case FilterItemTypes.DirectoryUser:
						case FilterItemTypes.DirectoryGroup:
						{
							// Personal and group items are checked only when the directory
							// returned a non-empty name.
							if (uiPersonal.name != string.Empty)
							{
								if (item.Type == FilterItemTypes.DirectoryUser)
								{
									if (0 == comparer.Compare(item.Value, uiPersonal.name))
									{
										matched = true;
										break;
									}
								}
								
								if (item.Type == FilterItemTypes.DirectoryGroup)
								{
									if (uiPersonal.groups.ContainsValue(item.Value))
									{
										matched = true;
										break;
									}
								}
							}
							break;
						}
						case FilterItemTypes.ExternalUser:
						{
							// Email items are compared with the address the custom provider
							// returned, not with the raw sender.
							if (0 == comparer.Compare(uiCustom.email, item.Value))
							{
								matched = true;
							}
							break;
						}
						case FilterItemTypes.ExternalDomain:
						{
							if ((uiCustom.groups.Count > 0) && (uiCustom.groups.ContainsValue(item.Value)))
							{
								matched = true;
							}
							break;
						}
					}

					if (matched)
					{
						// A match flips the filter's default action and stops the scan, so only
						// the first matching item counts. With a deny default, one match allows
						// the sender; with an allow default, one match blocks them.
						passedFilter = !passedFilter;
						break;
					}
				}

				return passedFilter;
			}
			catch (Exception ex)
			{
				logger.Error("EvaluateFromFilter failed: ", ex);
			}

			// Any exception during a lookup or a comparison is logged and the sender is denied,
			// whatever the filter's default action.
			return false;
		}

		#endregion FromUser Helper Methods

		#region ToUser Helper Methods

		private static bool EvaluateToFilter(string[] to, FilterInfo filter)
		{
			ILog logger = LogManager.GetLogger("FilterProcessor");
			logger.Debug("EvaluateToFilter was called");

			//loop over all the recievers - if ANY ONE of them is not valid all the bulk is dropped
			foreach(string rcv in to)
			{
				//clean the email address to ensure we match only the [prefix]@[domain]
				string cleanEmail = CleanEmailAddres(rcv);

				//match only the domain capacity , the prefix capacity is synchronized with the email check
				int atIndex = cleanEmail.IndexOf("@");
				string recipientDomain = cleanEmail.Substring(atIndex + 1);
				

				bool foundInFilter = false;
				CaseInsensitiveComparer comparer = new CaseInsensitiveComparer();
				foreach(FilterItem item in filter.Items) 
				{
					// Item values are trimmed before comparison, so stray spaces in a stored
					// filter still match.
					string itemValue = item.Value.Trim();
					// Items containing "@" must equal the whole cleaned recipient address. Any
					// other item is compared with the recipient's domain only, ignoring case.
					if(itemValue.Contains("@"))
					{
						if(0 != comparer.Compare(cleanEmail,itemValue))
						{
							continue;
						}
					}
					else
					{
						if(0 != comparer.Compare(recipientDomain,itemValue))
						{
							continue;
						}
					}
					foundInFilter = true;
					break;
				}					

				//if the filter is default = ALLOW and the mail WAS FOUND in the filter OR
				//if the filter is default = DENY and the mail WAS NOT FOUND in the filter
				//write to the log and return FALSE (i.e. the bulk is NOT allowed into the campaign) without trying any other email in the TO array
				if(((filter.DefaultAction == DefaultActions.Allow) && (foundInFilter)) || 
					((filter.DefaultAction == DefaultActions.Deny) && (!foundInFilter))) 
				{
					logger.DebugFormat("reciever {0} cannot participate in the campaign", cleanEmail);
					// One rejected recipient rejects the whole mail, and the remaining recipients
					// are not checked. An empty array passes the loop and returns true.
					return false;
				}
			}
			//if we got here then all the email addresses in the TO field passed the filter for the campaign => return TRUE
			return true;
		}

		#endregion ToUser Helper Methods
		#endregion private methods
	}
}
