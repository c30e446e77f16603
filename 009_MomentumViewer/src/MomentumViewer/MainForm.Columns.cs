/*
 * Adjusts the columns of one of four log lists on the form: it forces chosen columns visible,
 * rebuilds and auto-sizes them, then sets captions, minimum widths, the Status position and the
 * per-column image or text callbacks. Each list gets the same sequence with a different event
 * column and callback methods. A call from a worker thread is sent to the UI thread first. A list
 * that matches none of the four is left unchanged.
 */
using GemBox.Spreadsheet;
using PelvoNo;
using DICOMSharp;
using log4net;
using log4net.Appender;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using MomentumIPC;
using Newtonsoft.Json;
using BrightIdeasSoftware;
using System;
using MySql.Data.MySqlClient;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Security;
using System.Data.Entity.Infrastructure;
using Microsoft.Win32;
using LogicNP.CryptoLicensing;
using System.Media;
using System.ComponentModel.Design;
using System.CodeDom;
using static BrightIdeasSoftware.ObjectListView;

namespace MomentumViewer
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Can be called from any thread; calling it again only raises widths and fills callbacks
		/// that are still unset.
		/// </summary>
		void ConfigureColumns (FastDataListView olvWorklist)
		{
			if (this.InvokeRequired)
			{
				// Invoke blocks until the UI thread has run the nested call, and there
				// InvokeRequired is false, so the recursion goes only one level deep.
				this.Invoke ((MethodInvoker)delegate
				{
					ConfigureColumns (olvWorklist);
				});
			}
			else
			{
				// Lists are matched by reference against the form's own list fields, not by type
				// or name.
				if (olvWorklist == dicomList)
				{
					foreach (OLVColumn col in olvWorklist.AllColumns)
					{
						// Setting IsVisible alone does not change what is shown; the change takes
						// effect in the RebuildColumns call that follows.
						if (col.AspectName == "PatientID" || col.AspectName == "Description")
							col.IsVisible = true;
					}

					// Rebuild comes before auto-sizing so the newly shown columns are measured
					// too, and the width floors below come after auto-sizing so they are not
					// shrunk again.
					olvWorklist.RebuildColumns ();
					dicomList.AutoResizeColumns ();

					// Each width is only ever raised. For example, a Time column auto-sized to 95
					// becomes 130, while one sized to 160 stays at 160.
					foreach (OLVColumn col in olvWorklist.AllColumns)
					{
						if (col.AspectName == "Timestamp")
						{
							col.Text = "Time";
							if (col.Width < 130)
								col.Width = 130;
						}
						else if (col.AspectName == "Status")
						{
							col.Text = "Status";
							if (col.Width < 80)
								col.Width = 80;
							// A display index of 0 puts Status in the leftmost position.
							if (col.DisplayIndex > 0)
								col.DisplayIndex = 0;
							// A callback is set only when none exists, so a repeat call keeps
							// whatever getter was assigned earlier.
							if (col.ImageGetter == null)
								col.ImageGetter = GetIpcEventName;
						}
						else if (col.AspectName == "EventType")
						{
							col.Text = "Event";
							if (col.Width < 150)
								col.Width = 150;
							if (col.AspectToStringConverter == null)
								col.AspectToStringConverter = GetDicomEventDescription;
						}
						else if (col.AspectName == "Type")
						{
							col.Text = "Type";
							if (col.Width < 100)
								col.Width = 100;
						}
						else if (col.AspectName == "Source")
						{
							col.Text = "Source";
							if (col.Width < 100)
								col.Width = 100;
						}
						else if (col.AspectName == "Location" && col.Width < 200)
						{
							// Location gets a width floor but keeps its caption.
							col.Width = 200;
						}
					}
				}
				else if (olvWorklist == backgroundLogList)
				{
					foreach (OLVColumn col in olvWorklist.AllColumns)
					{
						if (col.AspectName == "PatientID" || col.AspectName == "Description")
							col.IsVisible = true;
					}

					olvWorklist.RebuildColumns ();
					backgroundLogList.AutoResizeColumns ();

					foreach (OLVColumn col in olvWorklist.AllColumns)
					{
						if (col.AspectName == "Timestamp")
						{
							col.Text = "Time";
							if (col.Width < 130)
								col.Width = 130;
						}
						else if (col.AspectName == "Status")
						{
							col.Text = "Status";
							if (col.Width < 80)
								col.Width = 80;
							if (col.DisplayIndex > 0)
								col.DisplayIndex = 0;
							if (col.ImageGetter == null)
								col.ImageGetter = GetIpcEventDescription;
						}
						else if (col.AspectName == "ServiceEvent")
						{
							col.Text = "Event";
							if (col.Width < 150)
								col.Width = 150;
							if (col.AspectToStringConverter == null)
								col.AspectToStringConverter = GetMomentumServiceEventDescription;
						}
						else if (col.AspectName == "Type")
						{
							col.Text = "Type";
							if (col.Width < 100)
								col.Width = 100;
						}
						else if (col.AspectName == "Source")
						{
							col.Text = "Source";
							if (col.Width < 100)
								col.Width = 100;
						}
						else if (col.AspectName == "Location" && col.Width < 200)
						{
							col.Width = 200;
						}
					}
				}
				else if (olvWorklist == hl7List)
				{
					// Without the worklist licence, the HL7 list's columns are left exactly as
					// they are, including their visibility.
					if (!m_WorklistLicensed)
						return;

					foreach (OLVColumn col in olvWorklist.AllColumns)
					{
						if (col.AspectName == "PatientID" || col.AspectName == "Description")
							col.IsVisible = true;
					}

					olvWorklist.RebuildColumns ();
					hl7List.AutoResizeColumns ();

					foreach (OLVColumn col in olvWorklist.AllColumns)
					{
						if (col.AspectName == "Timestamp")
						{
							col.Text = "Time";
							if (col.Width < 130)
								col.Width = 130;
						}
						else if (col.AspectName == "Status")
						{
							col.Text = "Status";
							if (col.Width < 80)
								col.Width = 80;
							if (col.DisplayIndex > 0)
								col.DisplayIndex = 0;
							if (col.ImageGetter == null)
								col.ImageGetter = GetIpcEventLabel;
						}
						else if (col.AspectName == "Hl7Event")
						{
							col.Text = "Event";
							if (col.Width < 150)
								col.Width = 150;
							if (col.AspectToStringConverter == null)
								col.AspectToStringConverter = GetHl7ServiceEventDescription;
						}
						else if (col.AspectName == "Type")
						{
							col.Text = "Type";
							if (col.Width < 100)
								col.Width = 100;
						}
						else if (col.AspectName == "Source")
						{
							col.Text = "Source";
							if (col.Width < 100)
								col.Width = 100;
						}
						else if (col.AspectName == "Location")
						{
							// Same 200 floor as the other lists, written as a nested check.
							if (col.Width < 200)
								col.Width = 200;
						}
					}
				}
				else if (olvWorklist == databaseLogList)
				{
					foreach (OLVColumn col in olvWorklist.AllColumns)
					{
						// This list also forces Type and Location visible, yet after auto-sizing
						// only Time, Status and Source get captions or width floors, and no event
						// column is configured.
						if (col.AspectName == "Type" || col.AspectName == "PatientID" ||
							col.AspectName == "Description" || col.AspectName == "Location")
							col.IsVisible = true;
					}

					olvWorklist.RebuildColumns ();
					databaseLogList.AutoResizeColumns ();

					foreach (OLVColumn col in olvWorklist.AllColumns)
					{
						if (col.AspectName == "Timestamp")
						{
							col.Text = "Time";
							if (col.Width < 130)
								col.Width = 130;
						}
						else if (col.AspectName == "Status")
						{
							col.Text = "Status";
							if (col.Width < 80)
								col.Width = 80;
							if (col.DisplayIndex > 0)
								col.DisplayIndex = 0;
							if (col.ImageGetter == null)
								col.ImageGetter = GetIpcEventCaption;
						}
						else if (col.AspectName == "Source")
						{
							col.Text = "Source";
							if (col.Width < 100)
								col.Width = 100;
						}
					}
				}
			}
		}
	}
}
