/*
 * Registers a texture-file editor plug-in with a host. The constructor describes the single TgPcDx
 * file type. Load stores the host in an instance field and a static field and builds five menu and
 * toolbar controls. OnCommand routes their events to the DDSToolControl that the host reports as
 * active. Display names are looked up by numeric key in the host's language table, with English
 * defaults.
 */
using System;
using PluginInterface;
using System.Windows.Forms;
using System.Collections.Generic;

namespace SerzTools
{
	public class PluginMain : IPlugin
	{
		/// <summary>
		/// Static so code without an instance can reach the host; Load sets it and Unload clears
		/// it.
		/// </summary>
		private static IPluginHost globalHost;
		/// <summary>
		/// Indexed by position: OnCommand and RetrieveControlName compare against fixed slots 0, 1,
		/// 3 and 4, so any reordering in Load must be mirrored there.
		/// </summary>
		private RSBinToolControl[] controls;
				
		public static IPluginHost GlobalHost
		{
			get { return globalHost; }
		}
		
		public static Dictionary<int,string> LanguageStrings
		{
			get { return globalHost.LanguageStrings; }
		}

		public static string RetreiveLangageItem(int key, string defaultStr)
		{
			string str = "";

			// This depends on Load having set the host, whose current table is read each time. A
			// missing key falls back to the English default.
			if(!LanguageStrings.TryGetValue(key, out str))
				str = defaultStr;

			return str;
		}

		#region Plugin
		
		#region Properties		
		public string Author
		{
			get { return "Jane Doe (Example)"; }
		}
		
		private IPluginHost host;
		public IPluginHost Host
		{
			set { host = value; }
			get { return host; }
		}
		
		public string Name
		{
			get { return "DDS Tool"; }
		}
		
		public string Description
		{
			get { return Global.RetreiveLangageItem(76, "Allows manipulation of Rail Simulator texture files"); }
		}		
		
		public RSBinToolControl[] Commands
		{
			get { return controls; }
		}
		
		FileType[] fileTypes;
		public FileType[] FileTypes
		{
			get { return fileTypes; }
		}
		
		public Version Version
		{
			get	{ return new Version("0.9.0.0"); }
		}
		
		public Version RSBinToolStartCompatibility
		{
			get { return new Version("0.9.0.0"); }
		}
		#endregion
		
		#region Methods
		public string RetrieveControlName(RSBinToolControl rsbtc)
		{
			// Compared by reference; slot 2 (separator) and slot 4 (combo box) fall through to an
			// empty name.
			if (rsbtc == controls[0])
				return RetreiveLangageItem(77, "&Export DDS Data");
			else if (rsbtc == controls[1])
				return RetreiveLangageItem(78, "&Import DDS Data");
			else if (rsbtc == controls[3])
				return RetreiveLangageItem(80, "Zoom:");
			
			return "";
		}
		
		public string RetrieveFileTypeOpenFilter(FileType ft)
		{
			if (ft == fileTypes[0])
				return RetreiveLangageItem(79, "RS Texture File") + " (*.TgPcDx)|*.TgPcDx";
			
			return "";
		}
		
		public string RetrieveFileTypeSaveFilter(FileType ft)
		{
			if (ft == fileTypes[0])
				return RetreiveLangageItem(79, "RS Texture File") + " (*.TgPcDx)|*.TgPcDx";
			
			return "";
		}
		
		public string RetrieveFileTypeNewName(FileType ft)
		{
			if (ft == fileTypes[0])
				return RetreiveLangageItem(79, "RS Texture File") + " (TgPcDx)";
			
			return "";
		}
		
		public bool Load(IPluginHost host)
		{
			// Both the instance and static references point to the same host, so static lookups
			// work from here on.
			globalHost = this.host = host;

			controls = new RSBinToolControl[5];
			
			controls[0] = new RSBinToolControl(this);
			controls[0].Text = RetreiveLangageItem(77, "&Export DDS Data");
			controls[0].ItemPath = "StandardMenu:{b}&DDSTool@3";
			
			controls[1] = new RSBinToolControl(this);
			controls[1].Text = RetreiveLangageItem(78, "&Import DDS Data");
			controls[1].ItemPath = "StandardMenu:{b}&DDSTool@3";
			
			controls[2] = new RSBinToolControl(this);
			controls[2].IsSeparator = true;
			controls[2].ItemPath = "StandardToolbar";
			
			controls[3] = new RSBinToolControl(this);
			// Set as literal text here, while RetrieveControlName looks up key 80 for this slot.
			controls[3].Text = "Zoom:";
			controls[3].IsLabel = true;
			controls[3].ItemPath = "StandardToolbar";
			
			controls[4] = new RSBinToolControl(this);
			controls[4].Text = "4:10%|25%|50%|75%|100%|150%|200%";
			controls[4].IsComboBox = true;
			controls[4].ItemPath = "StandardToolbar";
			
			return true;
		}
		
		public void Unload(CancelUnloadArgs cancel)
		{
			// After this, LanguageStrings and RetreiveLangageItem have no host to read; the cancel
			// argument is not used.
			controls = null;
			globalHost = host = null;
		}
		
		public void OnCommand(RSBinToolControl control, CommandType command)
		{
			// The cast happens before checking which control fired, so every command expects the
			// active control to be a DDSToolControl.
			DDSToolControl c = (DDSToolControl)host.ActivePluginControl;
			
			if (control == controls[0] && command == CommandType.Pressed)
			{
				c.CommandExport();
			}
			else if (control == controls[1] && command == CommandType.Pressed)
			{
				c.CommandImport();
			}
			else if (control == controls[4] && command == CommandType.SelectedIndexChanged)
			{
				ToolStripComboBox cb = (ToolStripComboBox)control.ToolStripItem;
				// Strips the percent sign and scales to a factor; for example, "150%" becomes 150
				// and then 1.5f, and "10%" gives 0.1f.
				float zoom = Convert.ToSingle(((string)cb.SelectedItem).Replace("%",""))/100f;
				
				c.CommandZoom(zoom);
			}
		}
		#endregion

		#endregion
		public System.Windows.Forms.Control GetControlForFileType(FileType fileType)
		{
			// Each call creates a fresh DDSToolControl; any other file type gets null.
			if(fileType==fileTypes[0])
				return new DDSToolControl();
			return null;
		}
		public PluginMain()
		{
			// Built in the constructor, before Load sets the host, so the file type exists once
			// the plug-in is instantiated; its open and save filters are the same string.
			fileTypes = new FileType[1];
			fileTypes[0] = new FileType(Global.RetreiveLangageItem(79, "RS Texture File") + " (TgPcDx)", "TgPcDx", Global.RetreiveLangageItem(79, "RS Texture File") + " (*.TgPcDx)|*.TgPcDx", Global.RetreiveLangageItem(79, "RS Texture File") + " (*.TgPcDx)|*.TgPcDx", this);
			fileTypes[0].CanCreateNew = false;
        }
	}
}
