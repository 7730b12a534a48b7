/*
 * Runs a multi-portal video search inside a WPF user control, lists the hits, and plays a selected
 * hit in an embedded player frame. A search walks the portal toggle buttons one at a time.
 * ParseVideoSites picks the next checked, visible button whose Tag is still 0, stores that
 * portal's parameters in fields and starts WorkerSiteParser. That worker's DoWork fills a result
 * field off the UI thread, and its completion handler renders the results on the UI thread, then
 * calls ParseVideoSites again until no button is left. Playback uses the same pattern with
 * WorkerLinkParser, which resolves a page link into a stream URL, and the search options persist
 * in the current user's registry through InitControl and CloseControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Reflection;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Interop;
using HDX4VideoSitesWrapper;
using System.Web;

namespace MyTube6
{
	/// <summary>
	/// Interaktionslogik für ucSearchList.xaml
	/// </summary>
	public partial class ucSearchList : UserControl
	{
		/// <summary>
		/// Looked up from the running application in the constructor; supplies the language XML for
		/// localized texts and the registration control used by btnOverlay_Click.
		/// </summary>
		private MainWindow mainWindow; // Haupt-Fenster

		/// <summary>
		/// Provides vsites2Core, used by both workers for searches and link resolution, and
		/// PortalChecker, whose per-portal flags mark a portal as not searchable.
		/// </summary>
		public VideoSitesWrapper videoSitesWrapper;
		/// <summary>
		/// Reused for every portal. This works because each new start comes from the completion
		/// handler, after the previous run has ended; RunWorkerAsync on a busy worker throws.
		/// </summary>
		private BackgroundWorker WorkerSiteParser;

		/// <summary>
		/// Set in StartSearch and cleared when the portal chain ends or is canceled; StartSearch
		/// returns early while it is true, so a second search cannot interleave with a running
		/// chain.
		/// </summary>
		private bool bSearching;            // Suche läuft
		/// <summary>
		/// Only read at the top of ParseVideoSites, so a cancel takes effect after the portal being
		/// searched has finished and been rendered, not in the middle of a worker run.
		/// </summary>
		private bool bParserCanceled;       // Suche abgebrochen

		string vpSearchString;              // Suchstring
		/// <summary>
		/// Passed whole to the per-portal search and divided by 10 for the type search.
		/// </summary>
		int vpSearchCount;                  // größe der Ergebnisseite
		int vpItemsPerPortal;               // ist abhängig von den aktiven Portalen und wird in StartSearch() und in ParseVideoSites() aktualisiert
		/// <summary>
		/// Only increased for portals that are searchable, so hits from a portal flagged as not
		/// searchable are listed but not counted.
		/// </summary>
		int vpSearchResults;                // Summe der Einträge aller Portale

		// VideoSites2
		bool vsites2HDSearch;
		/// <summary>
		/// Request fields written on the UI thread in ParseVideoSites before RunWorkerAsync and
		/// read by WorkerSiteParser_DoWork. A null vsites2PortalName selects the type-based search
		/// with vsites2Portal; otherwise the search goes by portal name.
		/// </summary>
		HDX4VideoSites.VideoSites2.PortalType2 vsites2Portal;
		string vsites2PortalName;
		/// <summary>
		/// Written by WorkerSiteParser_DoWork and read in the completion handler. DoWork sets both
		/// to null when the search throws, which the handler then treats as zero hits.
		/// </summary>
		HDX4VideoSites.VideoSites2.VideoSearchByTypeResult2 vsites2Result;
		HDX4VideoSites.VideoSites2.VideoSearchResult2 vsites2PortalResult;

		/// <summary>
		/// Identifies the portal of the current run; the completion handler compares it to pick the
		/// logo separator and the PortalChecker flag to test.
		/// </summary>
		ePORTAL_TYPE ePortal;

		/// <summary>
		/// PlayerPlay writes vsites2InputUrl before starting this worker, its DoWork writes
		/// vsites2ResultUrl, and its completion handler reads that value on the UI thread.
		/// </summary>
		BackgroundWorker WorkerLinkParser;
		string vsites2InputUrl;
		string vsites2ResultUrl;

		/// <summary>
		/// Creates both background workers and wires their handlers once. Every later run reuses
		/// the same instances, so adding the handlers again would make each handler run twice.
		/// </summary>
		public ucSearchList()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

			videoSitesWrapper = new VideoSitesWrapper();
			WorkerSiteParser = new BackgroundWorker();
			WorkerSiteParser.DoWork += new DoWorkEventHandler(this.WorkerSiteParser_DoWork);
			WorkerSiteParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.WorkerSiteParser_RunWorkerCompleted);

			WorkerLinkParser = new BackgroundWorker();
			WorkerLinkParser.DoWork += new DoWorkEventHandler(this.WorkerLinkParser_DoWork);
			WorkerLinkParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.WorkerLinkParser_RunWorkerCompleted);
		}

		// control
		public void InitControl()
		{
			// registry version
			AssemblyTitleAttribute titleInfo = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
			// Reads the values CloseControl saved under a per-user key named after the assembly
			// title. OpenSubKey returns null when the key does not exist yet, so the first read
			// throws and all controls keep their XAML defaults. Values are read in order, so one
			// missing value stops the rest; for example, a missing iSearchHD leaves every portal
			// button untouched.
			string subKeyName = "Software\\Ralbevel Media\\" + titleInfo.Title + "\\Search";
			RegistryKey appKey = Registry.CurrentUser.OpenSubKey(subKeyName);

			// load search settings                
			try
			{
				comboSearchCount.SelectedIndex = ((int)appKey.GetValue("iSearchCount"));

				checkBoxSearchHD.IsChecked = IntToBool(((int)appKey.GetValue("iSearchHD")));

				foreach (ToggleButton tb in stackPortalButtons.Children)
				{
					// Each button's state is stored under the button's Name, so renaming a button
					// in XAML drops its saved state.
					tb.IsChecked = IntToBool(((int)appKey.GetValue(tb.Name)));
				}
			}
			catch (Exception) { }

			try
			{
				// Sets the master check box to match the restored buttons: checked, unchecked or
				// indeterminate.
				CheckPortalSelection();
			}
			catch (Exception) { }

			// appKey is null when the key was missing, hence the check before closing.
			if (appKey != null) appKey.Close();
		}

		/// <summary>
		/// Counterpart of InitControl: writes the same values under the same key.
		/// </summary>
		public void CloseControl()
		{
			// registry version
			AssemblyTitleAttribute titleInfo = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
			string subKeyName = "Software\\Ralbevel Media\\" + titleInfo.Title + "\\Search";
			// CreateSubKey opens the key or creates it, so saving also works on the first run.
			// Each value is stored as a DWord, which InitControl casts back to int.
			RegistryKey appKey = Registry.CurrentUser.CreateSubKey(subKeyName);

			// save search settings   
			try
			{
				appKey.SetValue("iSearchCount", comboSearchCount.SelectedIndex, RegistryValueKind.DWord);

				// IsChecked.Value throws for an indeterminate check box; the catch then skips this
				// value and every later one.
				appKey.SetValue("iSearchHD", BoolToInt(checkBoxSearchHD.IsChecked.Value), RegistryValueKind.DWord);

				foreach (ToggleButton tb in stackPortalButtons.Children)
				{
					appKey.SetValue(tb.Name, BoolToInt(tb.IsChecked.Value), RegistryValueKind.DWord);
				}
			}
			catch (Exception) { }
			appKey.Close();
		}

		/// <summary>
		/// Any nonzero value reads as true, matching the 1 written by BoolToInt.
		/// </summary>
		private bool IntToBool(int i)
		{
			if (i == 0) return false;
			return true;
		}
		private int BoolToInt(bool b)
		{
			if (b == false) return 0;
			return 1;
		}

		#region keyboard handling
		/// <summary>
		/// Pressing Return in the search box starts the same search as the start button.
		/// </summary>
		private void txtSearchString_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				StartSearch();
			}
		}
		#endregion

		#region search control
		private void btnStartSearch_Click(object sender, RoutedEventArgs e)
		{
			StartSearch();
		}

		private void btnCancelSearch_Click(object sender, RoutedEventArgs e)
		{
			CancelSearch();
		}

		/// <summary>
		/// Validates input, resets per-search state and the UI, then hands control to
		/// ParseVideoSites, which starts the first portal; the rest of the chain runs from the
		/// worker completion handler. It does nothing for an empty search string or while a search
		/// runs, and it shows a localized message when no visible portal is checked.
		/// </summary>
		private void StartSearch()
		{
			// search string of at least 1 chars is required
			if (txtSearchString.Text.Length == 0) return;
			if (bSearching == true) return;

			// remove old search result
			listSearchResults.Items.Clear();

			// item counter
			vpItemsPerPortal = 0;
			vpSearchResults = 0;

			// set search parameters
			vpSearchCount = Convert.ToInt32(comboSearchCount.Text, 10);    // count of displayed hits
			vpSearchString = txtSearchString.Text;                          // search string

			// reset done-flags
			tbBlipTv.Tag = 0;
			// Tag serves as a per-search done flag: 0 means the portal still has to be searched, 1
			// means ParseVideoSites has already started it. The (int) casts in the checks below
			// rely on an int being stored here.
			tbClipfish.Tag = 0;
			tbDailymotion.Tag = 0;
			tbGoogleVideo.Tag = 0;
			tbMediathek.Tag = 0;
			tbMetacafe.Tag = 0;
			tbMyVideo.Tag = 0;
			tbNicoVideo.Tag = 0;
			tbSevenload.Tag = 0;
			tbSpike.Tag = 0;
			tbVimeo.Tag = 0;
			tbYahoo.Tag = 0;
			tbYouTube.Tag = 0;

			// at least one portal must be selected
			bool bFound = false;
			foreach (ToggleButton tb in stackPortalButtons.Children)
			{
				// Mirrors the test in ParseVideoSites, so a search only starts when at least one
				// portal is left to run.
				if ((tb.IsChecked == true) && (tb.Visibility == Visibility.Visible) && ((int)tb.Tag == 0))
				{
					bFound = true;
				}
			}

			if (bFound == false)
			{
				// The dialog is shown even when the localized text lookup throws.
				wndMessage dlg = new wndMessage();
				try
				{
					XmlNode xmlNode = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/V6/@TXT_NO_PORTALS_SEL");
					dlg.SetText(xmlNode.Value);
				}
				catch (Exception) { }
				dlg.ShowDialog();
				return;
			}

			// player stop
			PlayerStop();

			// indicate search in progress
			bSearching = true;

			// Swaps the start and cancel buttons and shows the progress wheel; the hit count stays
			// hidden until the chain finishes or is canceled.
			gridSearching.Visibility = Visibility.Visible;
			btnStartSearch.Visibility = Visibility.Hidden;
			btnCancelSearch.Visibility = Visibility.Visible;

			txtSearchListCount.Text = "0";
			txtSearchListSearching.Visibility = Visibility.Visible;
			txtSearchListHits.Visibility = Visibility.Hidden;
			txtSearchListCount.Visibility = Visibility.Hidden;

			// start parsing
			try
			{
				// Only starts the first portal and returns; results arrive later through
				// WorkerSiteParser_RunWorkerCompleted.
				ParseVideoSites();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Only raises the flag. The running worker is not interrupted, and ParseVideoSites
		/// restores the idle UI when the completion handler calls it next.
		/// </summary>
		private void CancelSearch()
		{
			// cancel parsing
			bParserCanceled = true;
		}

		/// <summary>
		/// Parse search page
		/// </summary>
		private void ParseVideoSites()
		{
			// Cleared on every step; the completion handler sets it to the count of the portal
			// just rendered before adding that count to vpSearchResults.
			vpItemsPerPortal = 0;

			// user aborted
			if (bParserCanceled)
			{
				// Restores the idle UI and clears both flags so the next StartSearch can run;
				// portals not yet searched keep Tag 0, which StartSearch resets anyway.
				btnStartSearch.Visibility = Visibility.Visible;
				btnCancelSearch.Visibility = Visibility.Hidden;
				gridSearching.Visibility = Visibility.Hidden;
				bSearching = false;
				bParserCanceled = false;

				// The hits found up to the cancel are shown.
				txtSearchListCount.Text = vpSearchResults.ToString();
				txtSearchListSearching.Visibility = Visibility.Hidden;
				txtSearchListHits.Visibility = Visibility.Visible;
				txtSearchListCount.Visibility = Visibility.Visible;
				return;
			}

			// the completed handler hid the progress wheel; it shows until the last portal is done
			gridSearching.Visibility = Visibility.Visible;

			// local vars
			vsites2HDSearch = false;
			// Read again for each portal, so toggling the HD box during a running chain affects
			// the portals still to be searched.
			if ((bool)checkBoxSearchHD.IsChecked) vsites2HDSearch = true;

			// search YouTube
			if ((tbYouTube.IsChecked == true) && (tbYouTube.Visibility == Visibility.Visible) && ((int)tbYouTube.Tag == 0))
			{
				// Portals are tried in this fixed order, which is also the order their sections
				// appear in the list. Each branch sets the request fields, starts the worker,
				// marks the button done and returns, so one search runs per call. For example,
				// with YouTube and Vimeo checked, the first call starts YouTube, the call from the
				// completion handler starts Vimeo, and the third call reaches the done block.
				vsites2PortalName = "YouTube";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.YOUTUBE;
				WorkerSiteParser.RunWorkerAsync();
				tbYouTube.Tag = 1;
				return;
			}
			// search BlipTv
			if ((tbBlipTv.IsChecked == true) && (tbBlipTv.Visibility == Visibility.Visible) && ((int)tbBlipTv.Tag == 0))
			{
				vsites2PortalName = "BlipTV";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.BLIPTV;
				WorkerSiteParser.RunWorkerAsync();
				tbBlipTv.Tag = 1;
				return;
			}
			// search Clipfish
			if ((tbClipfish.IsChecked == true) && (tbClipfish.Visibility == Visibility.Visible) && ((int)tbClipfish.Tag == 0))
			{
				vsites2PortalName = "Clipfish";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.CLIPFISH;
				WorkerSiteParser.RunWorkerAsync();
				tbClipfish.Tag = 1;
				return;
			}
			// search Dailymotion
			if ((tbDailymotion.IsChecked == true) && (tbDailymotion.Visibility == Visibility.Visible) && ((int)tbDailymotion.Tag == 0))
			{
				vsites2PortalName = "Dailymotion";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.DAILYMOTION;
				WorkerSiteParser.RunWorkerAsync();
				tbDailymotion.Tag = 1;
				return;
			}
			// search Google Video
			if ((tbGoogleVideo.IsChecked == true) && (tbGoogleVideo.Visibility == Visibility.Visible) && ((int)tbGoogleVideo.Tag == 0))
			{
				vsites2PortalName = "GoogleVideo";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.GOOGLEVIDEO;
				WorkerSiteParser.RunWorkerAsync();
				tbGoogleVideo.Tag = 1;
				return;
			}
			// search Metacafe
			if ((tbMetacafe.IsChecked == true) && (tbMetacafe.Visibility == Visibility.Visible) && ((int)tbMetacafe.Tag == 0))
			{
				vsites2PortalName = "Metacafe";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.METACAFE;
				WorkerSiteParser.RunWorkerAsync();
				tbMetacafe.Tag = 1;
				return;
			}
			// search MyVideo
			if ((tbMyVideo.IsChecked == true) && (tbMyVideo.Visibility == Visibility.Visible) && ((int)tbMyVideo.Tag == 0))
			{
				vsites2PortalName = "MyVideo";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.MYVIDEO;
				WorkerSiteParser.RunWorkerAsync();
				tbMyVideo.Tag = 1;
				return;
			}
			// search NicoVideo
			if ((tbNicoVideo.IsChecked == true) && (tbNicoVideo.Visibility == Visibility.Visible) && ((int)tbNicoVideo.Tag == 0))
			{
				vsites2PortalName = "NicoVideo";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.NICO;
				WorkerSiteParser.RunWorkerAsync();
				tbNicoVideo.Tag = 1;
				return;
			}
			// search Sevenload
			if ((tbSevenload.IsChecked == true) && (tbSevenload.Visibility == Visibility.Visible) && ((int)tbSevenload.Tag == 0))
			{
				vsites2PortalName = "Sevenload";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.SEVENLOAD;
				WorkerSiteParser.RunWorkerAsync();
				tbSevenload.Tag = 1;
				return;
			}
			// search Spike
			if ((tbSpike.IsChecked == true) && (tbSpike.Visibility == Visibility.Visible) && ((int)tbSpike.Tag == 0))
			{
				vsites2PortalName = "Spike";
				vsites2Portal = null;
				// The Spike button maps to IFILM, so the completion handler tests search_iFilm for
				// it.
				ePortal = ucSearchList.ePORTAL_TYPE.IFILM;
				WorkerSiteParser.RunWorkerAsync();
				tbSpike.Tag = 1;
				return;
			}
			// search Vimeo 
			if ((tbVimeo.IsChecked == true) && (tbVimeo.Visibility == Visibility.Visible) && ((int)tbVimeo.Tag == 0))
			{
				vsites2PortalName = "Vimeo";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.VIMEO;
				WorkerSiteParser.RunWorkerAsync();
				tbVimeo.Tag = 1;
				return;
			}
			// search Yahoo
			if ((tbYahoo.IsChecked == true) && (tbYahoo.Visibility == Visibility.Visible) && ((int)tbYahoo.Tag == 0))
			{
				vsites2PortalName = "YahooVideo";
				vsites2Portal = null;
				ePortal = ucSearchList.ePORTAL_TYPE.YAHOO;
				WorkerSiteParser.RunWorkerAsync();
				tbYahoo.Tag = 1;
				return;
			}
			// search Mediathek
			if ((tbMediathek.IsChecked == true) && (tbMediathek.Visibility == Visibility.Visible) && ((int)tbMediathek.Tag == 0))
			{
				// Only this portal uses the type-based search: the null portal name makes
				// WorkerSiteParser_DoWork call SearchVideosByType with this single PortalType2,
				// and makes the completion handler read vsites2Result.
				vsites2PortalName = null;
				vsites2Portal = new HDX4VideoSites.VideoSites2.PortalType2("Mediathek");
				ePortal = ucSearchList.ePORTAL_TYPE.MT;
				WorkerSiteParser.RunWorkerAsync();
				tbMediathek.Tag = 1;
				return;
			}

			// search done
			bSearching = false;
			// Reached when no checked, visible button still has Tag 0: the chain ends, the idle UI
			// returns and the total hit count is shown.
			gridSearching.Visibility = Visibility.Hidden;
			btnStartSearch.Visibility = Visibility.Visible;
			btnCancelSearch.Visibility = Visibility.Hidden;

			txtSearchListCount.Text = vpSearchResults.ToString();
			txtSearchListSearching.Visibility = Visibility.Hidden;
			txtSearchListHits.Visibility = Visibility.Visible;
			txtSearchListCount.Visibility = Visibility.Visible;
		}
		#endregion

		/// <summary>
		/// Runs on a pool thread, so it only reads the request fields and writes a result field,
		/// without touching controls. Exceptions are caught here and clear both results instead of
		/// reaching e.Error.
		/// </summary>
		private void WorkerSiteParser_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// VideoSites2
				if (vsites2PortalName == null)
				{
					// Integer division turns the hit count into the value passed to the type
					// search: 50 becomes 5, 25 becomes 2 and anything below 10 becomes 0.
					vsites2Result = videoSitesWrapper.vsites2Core.SearchVideosByType(vpSearchString, (vpSearchCount / 10), vsites2HDSearch, new HDX4VideoSites.VideoSites2.PortalType2[] { vsites2Portal });
				}
				else
				{
					vsites2PortalResult = videoSitesWrapper.vsites2Core.SearchVideosByPortal(vsites2PortalName, vpSearchString, vpSearchCount, vsites2HDSearch);
				}
			}
			catch
			{
				vsites2Result = null;
				vsites2PortalResult = null;
			}
		}
		/// <summary>
		/// Runs on the UI thread after each portal search. It appends a logo separator for the
		/// current portal and, when PortalChecker flags the portal, a not-searchable note. Then it
		/// adds one list item per returned video or a no-hits note, adds the count to the total,
		/// and calls ParseVideoSites to continue the chain.
		/// </summary>
		private void WorkerSiteParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// parser done, hide progress wheel
			gridSearching.Visibility = Visibility.Hidden;

			// Placeholders used when the language lookup fails; each localized text gets two
			// leading spaces and a line break.
			string msgNoHits = "...";
			string msgNotSearchable = "...";
			try
			{
				XmlNode xmlNoHits = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Find/@TXT_NORESULTSFOUND");
				XmlNode xmlNotSearchable = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Messages/@MSG_NOT_SEARCHABLE");
				msgNoHits = "  " + xmlNoHits.Value + "\r\n";
				msgNotSearchable = "  " + xmlNotSearchable.Value + "\r\n";
			}
			catch (Exception) { }

			// result found
			bool bFound = false;

			// all portals
			//bliptv
			ucSearchListSeparator sep_BlipTV;
			// Only the block matching ePortal runs. In these blocks bFound means the portal is
			// flagged as not searchable, not that hits were found. It suppresses the no-hits line
			// and keeps this portal's count out of vpSearchResults, although any returned videos
			// are still listed.
			if (ePortal == ePORTAL_TYPE.BLIPTV)
			{
				sep_BlipTV = new ucSearchListSeparator();
				sep_BlipTV.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoBlipTv.png"));
				sep_BlipTV.PortalName = "bliptv";
				listSearchResults.Items.Add(sep_BlipTV);
				sep_BlipTV.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_BlipTV == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// clipfish
			ucSearchListSeparator sep_Clipfish;
			if (ePortal == ePORTAL_TYPE.CLIPFISH)
			{
				sep_Clipfish = new ucSearchListSeparator();
				sep_Clipfish.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoClipfish.png"));
				sep_Clipfish.PortalName = "clipfish";
				listSearchResults.Items.Add(sep_Clipfish);
				sep_Clipfish.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_Clipfish == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// dailymotion
			ucSearchListSeparator sep_Dailymotion;
			if (ePortal == ePORTAL_TYPE.DAILYMOTION)
			{
				sep_Dailymotion = new ucSearchListSeparator();
				sep_Dailymotion.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoDailyMotion.png"));
				sep_Dailymotion.PortalName = "dailymotion";
				listSearchResults.Items.Add(sep_Dailymotion);
				sep_Dailymotion.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_Dailymotion == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// Google Video
			ucSearchListSeparator sep_GoogleVideo;
			if (ePortal == ePORTAL_TYPE.GOOGLEVIDEO)
			{
				sep_GoogleVideo = new ucSearchListSeparator();
				sep_GoogleVideo.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoGoogleVideo.png"));
				sep_GoogleVideo.PortalName = "googlevideo";
				listSearchResults.Items.Add(sep_GoogleVideo);
				sep_GoogleVideo.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_GoogleVideo == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// mediathek
			ucSearchListSeparator sep_Mediathek;
			if (ePortal == ePORTAL_TYPE.MT)
			{
				sep_Mediathek = new ucSearchListSeparator();
				sep_Mediathek.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoMediathek.png"));
				sep_Mediathek.PortalName = "mediathek";
				listSearchResults.Items.Add(sep_Mediathek);
				sep_Mediathek.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_MT == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// Metacafe
			ucSearchListSeparator sep_Metacafe;
			if (ePortal == ePORTAL_TYPE.METACAFE)
			{
				sep_Metacafe = new ucSearchListSeparator();
				sep_Metacafe.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoMetacafe.png"));
				sep_Metacafe.PortalName = "metacafe";
				listSearchResults.Items.Add(sep_Metacafe);
				sep_Metacafe.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_Metacafe == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// MyVideo
			ucSearchListSeparator sep_MyVideo;
			if (ePortal == ePORTAL_TYPE.MYVIDEO)
			{
				sep_MyVideo = new ucSearchListSeparator();
				sep_MyVideo.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoMyVideo.png"));
				sep_MyVideo.PortalName = "myvideo";
				listSearchResults.Items.Add(sep_MyVideo);
				sep_MyVideo.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_MyVideo == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// NicoVideo
			ucSearchListSeparator sep_NicoVideo;
			if (ePortal == ePORTAL_TYPE.NICO)
			{
				sep_NicoVideo = new ucSearchListSeparator();
				sep_NicoVideo.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoNicoVideo.png"));
				sep_NicoVideo.PortalName = "nicovideo";
				listSearchResults.Items.Add(sep_NicoVideo);
				sep_NicoVideo.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_NicoVideo == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// Sevenload
			ucSearchListSeparator sep_Sevenload;
			if (ePortal == ePORTAL_TYPE.SEVENLOAD)
			{
				sep_Sevenload = new ucSearchListSeparator();
				sep_Sevenload.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoSevenLoad.png"));
				sep_Sevenload.PortalName = "sevenload";
				listSearchResults.Items.Add(sep_Sevenload);
				sep_Sevenload.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_Sevenload == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// Spike
			ucSearchListSeparator sep_Spike;
			if (ePortal == ePORTAL_TYPE.IFILM)
			{
				sep_Spike = new ucSearchListSeparator();
				sep_Spike.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoSpike.png"));
				sep_Spike.PortalName = "spike";
				listSearchResults.Items.Add(sep_Spike);
				sep_Spike.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_iFilm == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// Vimeo
			ucSearchListSeparator sep_Vimeo;
			if (ePortal == ePORTAL_TYPE.VIMEO)
			{
				sep_Vimeo = new ucSearchListSeparator();
				sep_Vimeo.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoVimeo.png"));
				sep_Vimeo.PortalName = "vimeo";
				listSearchResults.Items.Add(sep_Vimeo);
				sep_Vimeo.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_Vimeo == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// Yahoo
			ucSearchListSeparator sep_Yahoo;
			if (ePortal == ePORTAL_TYPE.YAHOO)
			{
				sep_Yahoo = new ucSearchListSeparator();
				sep_Yahoo.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoYahoo.png"));
				sep_Yahoo.PortalName = "yahoo";
				listSearchResults.Items.Add(sep_Yahoo);
				sep_Yahoo.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_Yahoo == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}
			// YouTube
			ucSearchListSeparator sep_YouTube;
			if (ePortal == ePORTAL_TYPE.YOUTUBE)
			{
				sep_YouTube = new ucSearchListSeparator();
				sep_YouTube.imgSeparator.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/Logos/LogoYouTube.png"));
				sep_YouTube.PortalName = "youtube";
				listSearchResults.Items.Add(sep_YouTube);
				sep_YouTube.Width = listSearchResults.Width;

				if (videoSitesWrapper.PortalChecker.search_YouTube == false)
				{
					vpItemsPerPortal = 0;
					bFound = true;
					listSearchResults.Items.Add(msgNotSearchable);
				}
			}

			// add all data


			if (vsites2PortalName == null)
			{
				// VideoSites2
				// portal
				int iNumberOfVideos = 0;
				// Results can hold several portals. All their videos go under the one separator
				// and are counted together. A failed search left no result and counts as no hits.
				if (vsites2Result != null)
				foreach (KeyValuePair<String, HDX4VideoSites.VideoSites2.VideoSearchResult2> portal in vsites2Result.Results)
				{
					// portal->videos
					for (int b = 0; b < portal.Value.Videos.Count; b++)
					{
						// add item and get pointer to it
						ucSearchListItem listItem = new ucSearchListItem();

						// format list item
						try
						{
							// Each field is set in its own try, so a missing title or HQ flag does
							// not stop the item from being added; this path sets no duration or
							// views.
							listItem.MovieLabel.Text = portal.Value.Videos[b].Title;
						}
						catch { }
						try
						{
							if (portal.Value.Videos[b].IsHQ)
							{
								listItem.imgHD.Visibility = Visibility.Visible;
							}
						}
						catch { }

						// download movie thumbnail
						try
						{
							// A BitmapImage with a web UriSource downloads after EndInit without
							// blocking the list. An invalid URL throws in the Uri constructor and
							// leaves the item without a thumbnail.
							Uri uriThumb = new Uri(portal.Value.Videos[b].ThumbnailUrl);
							BitmapImage imgThumb = new BitmapImage();
							imgThumb.BeginInit();
							imgThumb.CacheOption = BitmapCacheOption.Default;
							imgThumb.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
							imgThumb.UriSource = uriThumb;
							imgThumb.EndInit();

							listItem.MovieThumb.Source = imgThumb;
						}
						catch (Exception)
						{
						}

						// set data
						listItem.FileLink = portal.Value.Videos[b].VideoPageURL;
						// FileLink holds the page URL that PlayerPlay later hands to
						// WorkerLinkParser.
						listItem.EmbeddedLink = portal.Value.Videos[b].EmbeddedCode;

						// add item in list
						listSearchResults.Items.Add(listItem);
						// Counts videos across every portal in the result; for example, two
						// portals with 3 and 4 videos give 7.
						iNumberOfVideos++;
					}
				}
				// Stored in the field so the shared code below can add it to vpSearchResults.
				vpItemsPerPortal = iNumberOfVideos;
				if ((vpItemsPerPortal <= 0) && (bFound == false))
					listSearchResults.Items.Add(msgNoHits);
			}
			else
			{
				// VideoSites2
				// videos
				for (int b = 0; vsites2PortalResult != null && b < vsites2PortalResult.Videos.Count; b++)
				{
					// add item and get pointer to it
					ucSearchListItem listItem = new ucSearchListItem();

					// format list item
					try
					{
						// Title, duration and views share one try, so a failure on the title also
						// leaves duration and views empty.
						listItem.MovieLabel.Text = vsites2PortalResult.Videos[b].Title;
						listItem.MovieDuration.Text = vsites2PortalResult.Videos[b].Duration;
						listItem.MovieViews.Text = vsites2PortalResult.Videos[b].Views;
					}
					catch { }
					try
					{
						if (vsites2PortalResult.Videos[b].IsHQ)
						{
							listItem.imgHD.Visibility = Visibility.Visible;
						}
					}
					catch { }

					// download movie thumbnail
					try
					{
						Uri uriThumb = new Uri(vsites2PortalResult.Videos[b].ThumbnailUrl);
						BitmapImage imgThumb = new BitmapImage();
						imgThumb.BeginInit();
						imgThumb.CacheOption = BitmapCacheOption.Default;
						imgThumb.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
						imgThumb.UriSource = uriThumb;
						imgThumb.EndInit();

						listItem.MovieThumb.Source = imgThumb;
					}
					catch (Exception)
					{
					}

					// set data
					listItem.FileLink = vsites2PortalResult.Videos[b].VideoPageURL;
					listItem.EmbeddedLink = vsites2PortalResult.Videos[b].EmbeddedCode;

					// add item in list
					listSearchResults.Items.Add(listItem);
				}
				// Taken from the result rather than counted while adding; the two match because
				// every video gets an item even when its fields fail.
				vpItemsPerPortal = (vsites2PortalResult == null) ? 0 : vsites2PortalResult.Videos.Count;
				if ((vpItemsPerPortal <= 0) && (bFound == false))
					listSearchResults.Items.Add(msgNoHits);
			}


			// Example: a searchable portal with 12 hits raises vpSearchResults from 30 to 42,
			// while a flagged portal adds nothing even if it returned videos.
			if (bFound == false)
			{
				vpSearchResults += vpItemsPerPortal;
			}

			// parse next portal
			ParseVideoSites();
		}


		#region message service
		/// <summary>
		/// Shows the text with the messageShow storyboard and starts a 4-second timer. A new
		/// message before expiry replaces the text and restarts the countdown, because the old
		/// timer is stopped and a fresh one is created.
		/// </summary>
		public void ShowMessage(string message)
		{
			//set the text to the textblock
			this.txtMessage.Text = message;

			//show the first color brush fade
			this.borderMessage.Visibility = Visibility.Visible;
			Storyboard sb = this.FindResource("messageShow") as Storyboard;
			sb.Begin();

			//setup the disappearing timer
			try
			{
				// On the first call dispatcherTimer is still null, so Stop throws and the catch
				// skips it.
				dispatcherTimer.Stop();
			}
			catch (Exception) { }

			dispatcherTimer = new DispatcherTimer();
			dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
			dispatcherTimer.Interval = new TimeSpan(0, 0, 4);
			dispatcherTimer.Start();
		}

		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			//stop the expire timer
			dispatcherTimer.Stop();

			//start the fade out
			Storyboard sb = this.FindResource("messageHide") as Storyboard;
			// The storyboard is a shared resource, so the handler is added only once.
			sb.Completed -= new EventHandler(sb_Completed);
			sb.Completed += new EventHandler(sb_Completed);
			sb.Begin();
		}

		/// <summary>
		/// Runs after the messageHide fade-out and ends the message cycle started by ShowMessage.
		/// </summary>
		private void sb_Completed(object sender, EventArgs e)
		{
			//hide the flash
			this.borderMessage.Visibility = Visibility.Hidden;
		}
		private DispatcherTimer dispatcherTimer;
		#endregion




		/// <summary>
		/// Starts resolving the selected hit for playback. Returns false for an empty list, for no
		/// selection, or for a selected separator or text line, because the cast to
		/// ucSearchListItem then throws. Returns true once the link worker is running, including
		/// when it was already busy and no new run started; the player appears later in
		/// WorkerLinkParser_RunWorkerCompleted.
		/// </summary>
		public bool PlayerPlay()
		{
			// empty search results
			if (listSearchResults.Items.Count <= 0)
			{
				return false;
			}
			if ((listSearchResults.SelectedIndex < 0) ||
				 (listSearchResults.SelectedIndex >= listSearchResults.Items.Count))
			{
				return false;
			}

			// check if list is filled
			int nitems = listSearchResults.Items.Count;
			if (nitems == 0) return false;

			// get url
			vsites2InputUrl = null;
			try
			{
				vsites2InputUrl = ((ucSearchListItem)(listSearchResults.Items[listSearchResults.SelectedIndex])).FileLink;
			}
			catch (Exception)
			{
				return false;
			}

			if (!WorkerLinkParser.IsBusy)
			{
				// run thread
				WorkerLinkParser.RunWorkerAsync();
			}

			return true;
		}
		/// <summary>
		/// Clearing the frame source and hiding the player grid ends playback; StartSearch calls
		/// this before a new search begins.
		/// </summary>
		public void PlayerStop()
		{
			try
			{
				FlashFrame.Source = null;
				gridPlayer.Visibility = Visibility.Hidden;
			}
			catch { }
		}

		/// <summary>
		/// Runs off the UI thread and takes the first entry of the resolved item's Videos as the
		/// playable URL. Any failure, including an empty list, leaves vsites2ResultUrl null, which
		/// the completion handler reports as failed.
		/// </summary>
		private void WorkerLinkParser_DoWork(object sender, DoWorkEventArgs e)
		{
			vsites2ResultUrl = null;
			try
			{
				// VideoSites2
				HDX4VideoSites.VideoSites2.VideoItem2 videoItem = videoSitesWrapper.vsites2Core.GetVideoItemResult(vsites2InputUrl).VideoItem;
				vsites2ResultUrl = videoItem.Videos[0].Url;
			}
			catch { }
		}
		/// <summary>
		/// On success, builds the player page address with the stream URL as its last query
		/// parameter and loads it into FlashFrame; otherwise it shows the localized failure text
		/// through ShowMessage.
		/// </summary>
		private void WorkerLinkParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// success
			if ((vsites2ResultUrl != null) && (vsites2ResultUrl.Length > 0))
			{
				string player_prepend = "http://player.ralbevel.com/fp.php?" +
								"width=510" +
								"&height=380" +
								"&autoplay=true" +
								"&controls=true" +
								"&logo=false" +
								"&playlist=false" +
								"&url=";
				string fulllink = vsites2ResultUrl;
				// Percent-encodes the stream URL so its own '?', '&' and '=' stay inside the url
				// parameter; for example, 'a b&c=d' becomes 'a+b%26c%3dd'.
				fulllink = System.Web.HttpUtility.UrlEncode(fulllink, Encoding.ASCII);

				string player_source = player_prepend + fulllink;

				try
				{
					FlashFrame.Source = new Uri(player_source);
				}
				catch { }

				gridPlayer.Visibility = Visibility.Visible;
				return;
			}

			// error
			try
			{
				XmlNode xmlNode = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Download/@TXT_INFO_FAILED");
				ShowMessage(xmlNode.Value);
			}
			catch (Exception) { }
		}

		private void btnClosePlayer_Click(object sender, RoutedEventArgs e)
		{
			PlayerStop();
		}



		/// <summary>
		/// Checked selects every portal button and unchecked clears them. The indeterminate state
		/// is turned into unchecked and also clears all buttons. Hidden buttons change too.
		/// </summary>
		private void checkBoxPlatforms_Click(object sender, RoutedEventArgs e)
		{
			if (checkBoxPlatforms.IsChecked == true)
			{
				foreach (ToggleButton tb in stackPortalButtons.Children)
				{
					tb.IsChecked = true;
				}
			}
			else if (checkBoxPlatforms.IsChecked == false)
			{
				foreach (ToggleButton tb in stackPortalButtons.Children)
				{
					tb.IsChecked = false;
				}
			}
			else
			{
				checkBoxPlatforms.IsChecked = false;

				foreach (ToggleButton tb in stackPortalButtons.Children)
				{
					tb.IsChecked = false;
				}
			}
		}

		/// <summary>
		/// After any portal button click, marks the master box indeterminate and lets
		/// CheckPortalSelection settle it.
		/// </summary>
		private void BtnPortal_Click(object sender, RoutedEventArgs e)
		{
			// When the master box is disabled, every button after the first child of the stack is
			// unchecked, so only the first portal can stay selected, whichever button was clicked.
			if (checkBoxPlatforms.IsEnabled == false)
			{
				// demo mode: only one portal can be selected
				int i = 0;
				foreach (ToggleButton cb in stackPortalButtons.Children)
				{
					if (i > 0)
					{
						cb.IsChecked = false;
					}
					i++;
				}
			}

			checkBoxPlatforms.IsChecked = null;
			CheckPortalSelection();
		}

		/// <summary>
		/// Derives the master box state from visible buttons only: none selected gives false, all
		/// selected gives true, and anything in between stays null. Example: 6 visible with 2
		/// selected stays null. With no visible buttons both tests match, and the second one leaves
		/// true.
		/// </summary>
		private void CheckPortalSelection()
		{
			int nPortals = 0;
			foreach (ToggleButton tb in stackPortalButtons.Children)
			{
				if (tb.Visibility == Visibility.Visible)
				{
					nPortals++;
				}
			}
			int nSelPortals = 0;
			foreach (ToggleButton tb in stackPortalButtons.Children)
			{
				if ((tb.IsChecked == true) && (tb.Visibility == Visibility.Visible))
				{
					nSelPortals++;
				}
			}

			checkBoxPlatforms.IsChecked = null;
			if (nSelPortals == 0)
			{
				checkBoxPlatforms.IsChecked = false;
			}
			if (nSelPortals == nPortals)
			{
				checkBoxPlatforms.IsChecked = true;
			}
		}

		#region action links

		private void btnOverlay_Click(object sender, RoutedEventArgs e)
		{
			// Forwards to the registration control's purchase handler and passes null for sender
			// and arguments.
			mainWindow.ctrlRegister.btnBuyNow_Click(null, null);
		}

		#endregion
		// portal type
		private enum ePORTAL_TYPE
		{
			/// <summary>
			/// Tags the portal of the current search run; set in ParseVideoSites and matched in the
			/// completion handler.
			/// </summary>
			NONE,
			YOUTUBE,
			MYVIDEO,
			CLIPFISH,
			IFILM,
			DAILYMOTION,
			BLIPTV,
			SEVENLOAD,
			GOOGLEVIDEO,
			YAHOO,
			METACAFE,
			MYSPACE,
			VIMEO,
			NICO,
			MT,
		}

		private void textBoxPlatforms_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
		}
	}
}
