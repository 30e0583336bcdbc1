/*
 * Maps service-type numbers to Yield entries loaded from an XML policy document at a URL, keeping
 * them in a SortedList keyed by int. Both constructors load the policy immediately. If fetching or
 * parsing fails, a built-in policy with basic, advanced and premium entries replaces whatever was
 * read. GetYield looks entries up by service type, and Save writes them back as children of
 * service_list.
 */
using System;
using System.Collections;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for ServicePolicy.
	/// </summary>
	public class ServicePolicy
	{
		private SortedList					_serviceTypes = new SortedList();
		private string						_url = "http://streaming.example/sys/service_policy.xml";

		public ServicePolicy(string url)
		{
			if ((url != null) && (!url.Equals("")))
			{
				this._url = url;
			}

			LoadPolicy();
		}
		public ServicePolicy()
		{
			LoadPolicy();
		}

		private void LoadPolicy()
		{
			// Clearing first means a reload starts from an empty map rather than adding to earlier
			// entries.
			_serviceTypes.Clear();
			try
			{
				XmlDocument serviceList = new XmlDocument();
				serviceList.Load(this._url);
				foreach(XmlNode node in serviceList.DocumentElement.ChildNodes)
				{
					if (node.Name.Equals("yield"))
					{
						// A yield element with no service_type attribute is keyed as 0;
						// SortedList.Add throws on a second element with the same key, which sends
						// the whole load to the default policy.
						int serviceID = Util.GetXmlNodeAttributeValue(node, "service_type", 0);
						Yield yield = new Yield(node.OuterXml);
						_serviceTypes.Add(serviceID, yield);
					}
				}
			}
			catch(Exception ex)
			{
				// CreateDefaultPolicy clears the list first, so entries read before the failure
				// are discarded.
				CreateDefaultPolicy();
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}
		}

		private void CreateDefaultPolicy()
		{
			_serviceTypes.Clear();
			_serviceTypes.Add((int)UserInfo.eServiceType.basic, new Yield(1,  1,  56, 10, 30, 1.99F));
			_serviceTypes.Add((int)UserInfo.eServiceType.advanced, new Yield(2,  2, 100, 20, 60, 3.99F));
			_serviceTypes.Add((int)UserInfo.eServiceType.premium, new Yield(5,  5, 150, 30, 70, 5.99F));
		}

		public bool Save(string file)
		{
			bool res = false;
			try
			{
				XmlDocument serviceList = new XmlDocument();
				serviceList.LoadXml("<service_list></service_list>");
				// SortedList enumerates keys in ascending order, so the file lists entries by
				// service-type number.
				foreach(int key in _serviceTypes.Keys)
				{
					((Yield)_serviceTypes[key]).ToXmlNode(serviceList, serviceList.DocumentElement, (UserInfo.eServiceType)key);
				}
				XmlTextWriter writer = new XmlTextWriter(file, System.Text.Encoding.UTF8);
				try { serviceList.Save(writer); }
				finally { writer.Close(); }
				res = true;
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}

			return res;
		}

		public Yield GetYield(UserInfo.eServiceType serviceType)
		{
			try
			{
				// The lookup is by key; a service type with no entry, or any failure, returns a new Yield.
				return (Yield)_serviceTypes[(int)serviceType] ?? new Yield();
			}
			catch (Exception)
			{
				return new Yield(); 
			}	
		}

		public SortedList ServiceTypes
		{
			get { return _serviceTypes; }
			// The setter replaces the list as a whole; GetYield and Save use the new list from
			// then on.
			set { _serviceTypes = value; }
		}
	}
}
