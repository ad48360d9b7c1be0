/*
 * Connects the application to NOAH as a fitting module and moves patient data in both directions.
 * Registration and unregistration go through the Registration API. ConnectToNoah runs
 * ModuleAPI.Connect on a BackgroundWorker while the calling thread polls the shared myCR flag, and
 * a successful connect subscribes EventPublisher_Notify to NOAH notifications. Reading works in
 * two stages: LoadSession and LoadAction parse audiogram XML into NoahAudData and write this
 * module's fitting blobs to a data file, then SetNewPatientData merges both into Program.Doc.
 * Writing goes the other way: AddActionToNoah stores Selection and Fitting actions and
 * AddJournalActionToNoah stores journal text. Every operation records its outcome in
 * newSessionData, selectedSessionID and selectedActionID for other code to act on.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.ComponentModel;
using Himsa.Noah.Modules;
using System.Windows.Forms;
using System.Data;
using System.Threading;

namespace PRIBELIO
{
    public partial class PRIBELIONoah : ICallbackHandler
    {
        #region Constants
        //NOAH constants
        private const int AppNoahID = 174;
        private const int AppIDAud = 1;
        /// <summary>
        /// Sent as ManufacturerModuleId when the module registers in RegisterToNoah4.
        /// </summary>
        private const int AppIDFit = 132;
        private const int AudModuleID = 11403265;
        /// <summary>
        /// The ID passed to Connect and UnRegisterModule. It is also compared with action.ModuleId
        /// throughout to tell this module's own actions apart from those written by other modules.
        /// </summary>
        private const int FittingModuleID = 11403396;
        #region xml node constants
        /// <summary>
        /// AudiogramHandleAll accepts audiogram XML in either of these two namespaces and checks
        /// this one first when both are declared.
        /// </summary>
        private const string AudiogramNameSpace = "http://www.himsa.com/Measurement/Audiogram";
        private const string AudiogramNameSpace502 = "http://www.himsa.com/Measurement/Audiogram/502";
        /// <summary>
        /// Default namespace of the root element of the Selection and Fitting XML built by
        /// AddSelectionAction and AddFittingAction.
        /// </summary>
        private const string SelectionNameSpace = "http://www.himsa.com/Instrument/Selection";
        private const string FittingNameSpace = "http://www.himsa.com/Instrument/Fitting";
        #endregion
        #endregion
        #region Variables
        /// <summary>
        /// Set by IterateThroughPatientObjects to true only when it finds a non-empty journal entry
        /// written by this module with today's create date. It is reset to false on every rebuild.
        /// </summary>
        public bool journalEditable = false;
        /// <summary>
        /// Set to true on a NOAH launch and on an ActivePatient notification. This class never
        /// clears it, so resetting it is left to other code.
        /// </summary>
        public bool DirtyPatientData;
        /// <summary>
        /// Set by LoadAudiogramFromAction once NoahAudData holds parsed data. SetNewPatientData
        /// consumes it and clears it.
        /// </summary>
        private bool audiogramAvailable;
        /// <summary>
        /// Set by LoadFittingFromAction after a fitting blob is written to the NOAH data file.
        /// SetNewPatientData consumes it by loading that file.
        /// </summary>
        private bool fittingAvailable;

        /// <summary>
        /// Written by three paths: the background connect in bgWorker_DoWork, a successful
        /// registration (Success) and a successful unregistration (NotRegistered). ConnectToNoah
        /// branches on it once the worker has finished.
        /// </summary>
        public ConnectRes cR = ConnectRes.NotConnected;
        /// <summary>
        /// These dates start at a fixed early sentinel so that any real audiogram or fitting date
        /// compares later than the initial value.
        /// </summary>
        private DateTime lastAudiogramDateTime = new DateTime(1900, 01, 01);
        private DateTime lastFittingDateTime = new DateTime(1900, 01, 01);
        /// <summary>
        /// Serves two purposes. The action notification handlers use it to drop a second
        /// notification that reports the same LastModifiedDate. The Demographics handler uses it as
        /// a five-second time gate.
        /// </summary>
        private DateTime lastUpdateTime = new DateTime(1900, 01, 01);

        /// <summary>
        /// A value of -1 means no session or action is selected. AddActionToNoah resets
        /// selectedSessionID to -1 after writing new data.
        /// </summary>
        public int selectedSessionID = -1;
        public int selectedActionID = -1;
        /// <summary>
        /// Holds a NoahUpdateState value cast to int, or -1 when nothing has been requested. Each
        /// NOAH operation in this class overwrites it with the refresh it needs.
        /// </summary>
        public int newSessionData = -1;

        /// <summary>
        /// True only while ConnectToNoah waits with notify set, meaning the status text and
        /// progress circle are showing. Every exit path from the wait resets it to false.
        /// </summary>
        public bool NoahConnectInProgress;

        /// <summary>
        /// Slot 0 holds the left ear and slot 1 the right, matching the "Left" and "Right" suffixes
        /// AudiogramHandleAll uses. Both slots stay null until an audiogram with a recognised root
        /// element has been parsed.
        /// </summary>
        private PRIBELIODoc.MedRxData[] NoahAudData = new PRIBELIODoc.MedRxData[2];
        #endregion
        /// <summary>
        /// The getter never returns null. After DisconnectFromNoah sets the field to null, the next
        /// read builds a fresh, unconnected ModuleAPI, so the null checks that follow it elsewhere
        /// always pass.
        /// </summary>
        public ModuleAPI moduleAPI
        {
            get
            {
                if (_moduleAPI == null)
                {
                    _moduleAPI = new ModuleAPI();
                }
                return _moduleAPI;
            }
            set { _moduleAPI = value; }
        }
        private ModuleAPI _moduleAPI;
        /// <summary>
        /// Runs bgWorker_DoWork, so a slow ModuleAPI.Connect does not block the thread that waits
        /// and shows the countdown.
        /// </summary>
        private BackgroundWorker bgWorker = new BackgroundWorker();
        /// <summary>
        /// The outcome of the background connect attempt. Pending means the worker has not
        /// finished. The other three values are set by bgWorker_DoWork.
        /// </summary>
        private enum MyConnectRes
        {
            Pending = -1,
            InvOpException = 5,
            OtherException = 6,
            Complete = 7
        }
        /// <summary>
        /// Data type codes that are compared with Action.DataType.Code when classifying NOAH
        /// actions and creating new ones.
        /// </summary>
        private static class NoahCodes
        {
            internal const int mcFitting = 0;
            internal const int mcMeasurement = 1;
            internal const int mcOther = 2;
            internal const int dtcAudiogram = 1;
            internal const short dtcHISelection_L = 129;
            internal const short dtcHISelection_R = 130;
            internal const short dtcHIFitting_L = 131;
            internal const short dtcHIFitting_R = 132;
            internal const int dtcJournalEntry = 256;
        }
        /// <summary>
        /// Shared between the worker thread, which writes it once, and ConnectToNoah, which resets
        /// it to Pending and then polls it.
        /// </summary>
        private PRIBELIONoah.MyConnectRes myCR = PRIBELIONoah.MyConnectRes.Pending;
        /// <summary>
        /// The length of one waiting round. The countdown loop runs t from 10 down to 2, so it
        /// sleeps nine times for one second each, about 9 s per round, unless the worker finishes
        /// first.
        /// </summary>
        private int connectDuration = 10;

        /// <summary>
        /// A fresh Action with a null DataType serves as the "no selection action found" marker
        /// tested in IterateThroughPatientObjects and ParseSelectionAction.
        /// </summary>
        private Himsa.Noah.Modules.Action leftInstrumentSelectionAction = new Himsa.Noah.Modules.Action();
        private Himsa.Noah.Modules.Action rightInstrumentSelectionAction = new Himsa.Noah.Modules.Action();
        /// <summary>
        /// Index 0 is left and index 1 is right. Each entry holds the serial number from the newest
        /// Selection action of this module, filled by IterateThroughPatientObjects. AddActionToNoah
        /// compares against it to decide whether a new Selection action is needed.
        /// </summary>
        private string[] selectedSerialNumbers = new string[2];

        /// <summary>
        /// When true, the converted audiogram XML and the selection XML read from NOAH are also
        /// written as files in PRIBELIO_DLL_FOLDER.
        /// </summary>
        private bool writeXmlToFile = true;
        /// <summary>
        /// Wiring happens only in stand-alone mode. Otherwise no DoWork handler is attached and
        /// moduleAPI is left to be created lazily.
        /// </summary>
        internal PRIBELIONoah()
        {
            if (Program.m_bStandAloneMode)
            {
                bgWorker.WorkerReportsProgress = true;
                bgWorker.WorkerSupportsCancellation = true;
                bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);

                // Replaces any lazily created instance, so the launch check below queries a fresh
                // API object.
                moduleAPI = new ModuleAPI();

                // if launched from NOAH <<<<<<<<<<<<<<<<<<<<<
                Himsa.Noah.Modules.LaunchInfo lInfo = moduleAPI.GetLaunchInfo();
                // A non-null ModuleId in the launch info is taken to mean that NOAH started this
                // process. It sets the launch flag and requests a new-patient refresh.
                if (lInfo.ModuleId != null)
                {
                    Program.m_bLaunchFromNoah = true;
                    newSessionData = (int)NoahUpdateState.NewPatientSet;
                }
            }
        }
        /// <summary>
        /// Must run after the connect attempt, because it acts only when launched from NOAH and cR
        /// is Success. It turns the launch action into a refresh request and a tab choice, loads
        /// the patient into the document and warns about print and language requests.
        /// </summary>
        public void CompleteLaunchFromNoah()
        {
            TabType TabToSelect = TabType.Noah;
            Himsa.Noah.Modules.LaunchInfo lInfo = moduleAPI.GetLaunchInfo();
            if ((lInfo.ModuleId != null) && (cR == ConnectRes.Success))
                // if it's a "Launch" and it connected, do stuff; otherwise nothing to do
            {
                if (moduleAPI.CurrentPatient != null)
                {
                    Himsa.Noah.Modules.Action lActionLaunch = lInfo.Action;
                    if (lActionLaunch != null)
                    {
                        selectedActionID = lActionLaunch.Id;
                        // Journal entries and Selection actions are not remembered as the selected
                        // action. The refresh state below is still set to LaunchData for them.
                        if ((lActionLaunch.DataType.Code == NoahCodes.dtcJournalEntry) || (lActionLaunch.DataType.Code == NoahCodes.dtcHISelection_L) || (lActionLaunch.DataType.Code == NoahCodes.dtcHISelection_R)) //if it's a journal entry, don't save it
                        {                    //if it's L-S or R-S, don't save them
                            selectedActionID = -1;
                        }
                        else if ((lActionLaunch.DataType.Code == NoahCodes.dtcHIFitting_L) || (lActionLaunch.DataType.Code == NoahCodes.dtcHIFitting_R)) //if it's a Fitting, select Fitting Tab instead
                        {   //means NOAH wants to show us a (possibly existing) action
                            // A fitting launch action switches the tab: the final SelectTab call
                            // opens the Fitting tab instead of staying on Noah.
                            TabToSelect = TabType.Fitting;
                        }
                        // Any launch action, whatever its type, leads to a LaunchData refresh.
                        newSessionData = (int)NoahUpdateState.LaunchData;
                    }
                    else //if (lInfo.Action == null) but session could be non-null
                    {   //means NOAH wants to open a session, but no action is selected
                        if (moduleAPI.CurrentSession != null)
                        {
                            // When no action is given but a session is, the session is remembered
                            // and a session refresh is requested. When neither is given,
                            // newSessionData keeps the NewPatientSet value from the constructor.
                            selectedSessionID = moduleAPI.CurrentSession.Id;
                            newSessionData = (int)NoahUpdateState.Session;
                        }
                    }
                    // Patient data is loaded whenever a current patient exists, whether the launch
                    // carried an action, a session or neither.
                    SetNewNoahPatientAndUser();
                    Program.Noah.DirtyPatientData = true;
                }   //end of if (moduleAPI.CurrentPatient != null)
                if (lInfo.Print)
                {
                    MessageBox.Show("To print, use the Print function on the toolbar from any tab in " + Program.AppName,
                                    Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                if (moduleAPI.LanguageId != 1033) // English (United States)
                {
                    MessageBox.Show("This module does not support languages other than English (United States)",
                                    Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }   //end of if (lInfo.ModuleId != null)
            // Noah is selected first even when TabToSelect is also Noah, in which case the same
            // tab is selected twice.
            Program.View.SelectTab(TabType.Noah);
            Program.View.SelectTab(TabToSelect);
        }
        /// <summary>
        /// Registers this executable with NOAH. ActionMake lists the data types the module creates,
        /// ActionShow the types it can display, which include audiogram formats 100, 200 and 500.
        /// Success only sets cR to Success. It does not connect. Errors are reported only when
        /// notify is true, and the method returns false.
        /// </summary>
        public bool RegisterToNoah4(bool notify)
        {
            bool retVal = false;
            try
            {
                using (Himsa.Noah.Modules.RegistrationData reg = new Himsa.Noah.Modules.RegistrationData
                {   //Mandatory
                    ModuleName = Program.NoahModuleName,
                    Version = Application.ProductVersion,
                    ModuleCategory = 0,
                    ExePath = Application.ExecutablePath,
                    ManufacturerId = AppNoahID,
                    ManufacturerModuleId = AppIDFit,
                    ButtonDLLPath = Application.ExecutablePath,
                    //Optional
                    HelpPath = "",
                    PrintHandler = Application.ExecutablePath,
					Show = true,
					ActionMake = new List<Himsa.Noah.Modules.Registration.DataType>
					{
                        new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcHIFitting_L, DataFmtStd = 100},        //L-Fitting
						new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcHIFitting_R, DataFmtStd = 100},  //R-Fitting
                        new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcHISelection_L, DataFmtStd = 100},        //L-Selection
                        new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcHISelection_R, DataFmtStd = 100},        //R-Selection
                        new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcJournalEntry, DataFmtStd = 100}         //Journal
					},
                    ActionShow = new List<Himsa.Noah.Modules.Registration.DataType>
					{
						new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcAudiogram, DataFmtStd = 100,},
						new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcAudiogram, DataFmtStd = 200,},
						new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcAudiogram, DataFmtStd = 500,},
						new Himsa.Noah.Modules.Registration.DataType { DataTypeCode= NoahCodes.dtcHIFitting_L, DataFmtStd = 100 },
						new Himsa.Noah.Modules.Registration.DataType { DataTypeCode= NoahCodes.dtcHIFitting_R, DataFmtStd = 200 },
						new Himsa.Noah.Modules.Registration.DataType { DataTypeCode = NoahCodes.dtcJournalEntry, DataFmtStd = 100 }
					},
                    Protocols = null,
                    ModuleAlias = new List<Himsa.Noah.Modules.Registration.ModuleAlias>
                    {
                        new Himsa.Noah.Modules.Registration.ModuleAlias {ManufacturerId = AppNoahID, ModuleId = 2},
                    },
                    IMCServer = "", //defaults to empty quotes
                    UninstallCmd = "", //defaults to empty quotes
                })
                using (Registration reg4 = new Registration())
                {
                    // Only an explicit true result marks success. A false result leaves cR
                    // unchanged and returns false without any message.
                    if (reg4.RegisterModule(reg) == true)
                    {
                        cR = ConnectRes.Success;
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (notify == true)
                {
                    MessageBox.Show("Unable to register with NOAH.\n\nInner error\n" + ex.Message,
                                     Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Removes the registration identified by AppNoahID and FittingModuleID. On success cR
        /// becomes NotRegistered, which ConnectToNoah later reports as "not yet registered". Errors
        /// are always shown and the method returns false.
        /// </summary>
        public bool UnregisterFromNoah4()
        {
            bool retVal = false;
            try
            {
                using (Registration reg = new Registration())
                {
                    if (reg.UnRegisterModule(AppNoahID, FittingModuleID) == true)
                    {
                        cR = ConnectRes.NotRegistered;
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not unregister the module from NOAH.\n\nInner error:\n" + ex.Message, Program.AppName + " - NOAH",
                                MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            return retVal;
        }

        /// <summary>
        /// It's up to the caller to update the display
        /// </summary>
        public bool SetPatientInNoah()
        {
            // Starts at -1 so that the method can tell "the call failed with a code" apart from
            // "no call was made or no code was returned". Only the first case produces a warning.
            int theErrCode = -1;
            bool retVal = false;

            // Passing null asks SetPatientByInfo to choose the patient itself. A success requests
            // an OldPatientSet refresh, and updating the display is left to the caller.
            if (moduleAPI != null)
                retVal = moduleAPI.SetPatientByInfo(null, out theErrCode);

            if (retVal == true)
                newSessionData = (int)NoahUpdateState.OldPatientSet;
            else if (theErrCode != -1)
                MessageBox.Show("The selected patient could not be set. This may be due to the operation being disallowed by another open module.",
                                Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            return retVal;
        }
        /// <summary>
        /// Gives this module's ID a fixed label and formats any other ID into a generic
        /// description.
        /// </summary>
        private static string ModuleIDTostring(int ModuleID)
        {
            if (ModuleID == FittingModuleID)
            {   // THIS MODULE !!!
                return "Fitting test module";
            }
            else
            {
                return String.Format("As unknown module with module ID {0}", ModuleID);
            }
        }
        /// <summary>
        /// Starts an asynchronous connect and waits for it on the calling thread in rounds of about
        /// nine seconds. When notify is set, it shows a countdown and asks after each round whether
        /// to keep waiting. It then reports the result based on myCR and cR. On success it
        /// subscribes to notifications and marks the view as connected. When setPatient is true and
        /// NOAH has no current patient, it asks NOAH to set one.
        /// </summary>
        public void ConnectToNoah(bool notify, bool setPatient)
        {
            try
            {
                // Returns before touching the worker, so a second call while connected does not
                // start another Connect.
                if (Program.View.NoahConnected == true)
                {
                    MessageBox.Show("Already connected to NOAH!", Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                // Connecting is refused outside stand-alone mode, where the constructor did not
                // attach the DoWork handler.
                if (!Program.m_bStandAloneMode)
                {
                    MessageBox.Show("Cannot connect to NOAH when operating in ALBETEC mode!", Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }

                // Must be reset before the worker starts. Otherwise a result left over from an
                // earlier attempt would end the wait immediately.
                myCR = PRIBELIONoah.MyConnectRes.Pending; // Init flag
                
                // When the worker is still busy with an earlier attempt, no new one starts, and
                // the loop below waits for the result of the one already running.
                if (!bgWorker.IsBusy)
                {
                    bgWorker.RunWorkerAsync();
                }

                // Starts as Yes so the do-while body runs at least once.
                DialogResult dr = DialogResult.Yes;
                if (notify)
                  {
                    NoahConnectInProgress = true;
                    PRIBELIOView.DisplayCircle( true );
                  }
                do
                {
                    // Wait the designated amount of time
                    for (int t = connectDuration; t > 1 && myCR == MyConnectRes.Pending; t--)
                    {
                        if (notify == true)
                            PRIBELIOView.DisplayStatus(StatusAction.Write, "Attempting to connect to NOAH.\n\n You can cancel in " + t.ToString() + "s");
                        // This sleep blocks the calling thread. The loop exits early as soon as
                        // the worker changes myCR from Pending.
                        Thread.Sleep(1000);
                    }

                    // Defaults to No, so without notify there is exactly one waiting round and no
                    // prompt.
                    dr = DialogResult.No;
                    // The prompt appears only if the worker is still pending after the round.
                    // Answering Yes starts another round of about nine seconds.
                    if (notify && myCR == MyConnectRes.Pending)
                      {
                        // Ask to wait another duration
                        dr = System.Windows.Forms.MessageBox.Show(new Form { TopMost = true }, "The connection to NOAH has still not been established.\n\nContinue to wait?",
                            Program.AppName + " - NOAH", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                      }
                } while (dr == DialogResult.Yes);
                // Still pending after the user declined means the attempt is abandoned.
                // CancelAsync only requests cancellation of the worker.
                if (myCR == MyConnectRes.Pending)
                {
                    if (bgWorker.IsBusy)
                        bgWorker.CancelAsync();
                    if (notify)
                    {
                        PRIBELIOView.DisplayStatus(StatusAction.Write, "Attempting to connect to NOAH: Canceled!");
                        PRIBELIOView.DisplayCircle( false );
                        NoahConnectInProgress = false;
                    }
                }
                else if (cR == ConnectRes.NotRegistered)
                  {
                  // Connect reported that the module is not registered. The status is cleared, and
                  // the message appears only when notify is set.
                  PRIBELIOView.DisplayStatus(StatusAction.Write, "Attempting to connect to NOAH: Failed!");
                  PRIBELIOView.DisplayCircle( false );
                  NoahConnectInProgress = false;
                  if (notify == true)
                    MessageBox.Show("The module is not yet registered with NOAH. Register and then attempt to connect",
                                    Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                  }
                else if (cR == ConnectRes.MultipleConnections)
                  {
                  // Another module of the same category already holds the connection. If NOAH
                  // launched this process, the message adds that the application will exit.
                  PRIBELIOView.DisplayStatus(StatusAction.Write, "Attempting to connect to NOAH: Failed!");
                  PRIBELIOView.DisplayCircle( false );
                  NoahConnectInProgress = false;
                  string errMssg = Program.AppName + " cannot connect with NOAH because another module of the same category is already connected.";
                  if (Program.m_bLaunchFromNoah)
                    errMssg = errMssg + "\n\n" + Program.AppName + " will now exit.";
                  MessageBox.Show(errMssg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                  }
                else if (cR == ConnectRes.AutoConnectionNotReleased)
                  {
                  // NOAH reports that an earlier connection was not released. The wording and the
                  // exit note follow the same pattern as the branch above.
                  PRIBELIOView.DisplayStatus(StatusAction.Write, "Attempting to connect to NOAH: Failed!");
                  PRIBELIOView.DisplayCircle( false );
                  NoahConnectInProgress = false;
                  string errMssg = Program.AppName + " cannot connect with NOAH because a previous connection has not been released.\nYou may need to restart the NOAH.";
                  if (Program.m_bLaunchFromNoah)
                    errMssg = errMssg + "\n\n" + Program.AppName + " will now exit.";
                  MessageBox.Show(errMssg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                  }
                else if (cR != ConnectRes.Success)
                  {
                  // Any other non-success result. When the worker caught
                  // InvalidOperationException, a more specific message points to a conflicting
                  // module.
                  PRIBELIOView.DisplayStatus(StatusAction.Write, "Attempting to connect to NOAH: Failed!");
                  PRIBELIOView.DisplayCircle( false );
                  NoahConnectInProgress = false;
                  string errMssg;
                  // cR still holds its previous value when the worker ended in an exception, so
                  // this branch is reached through myCR rather than a fresh cR.
                  if (myCR == MyConnectRes.InvOpException)
                      errMssg = Program.AppName + " was unable to connect to NOAH. Please verify that another module of the same type is not already connected.";
                  else
                      errMssg = Program.AppName + " failed to connect with NOAH.";
                  if (Program.m_bLaunchFromNoah)
                      errMssg = errMssg + "\n\n" + Program.AppName + " will now exit.";
                  MessageBox.Show(errMssg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                  }
                else // We got connected
                  {
                  // Reached only when cR is Success and the worker has completed.
                  PRIBELIOView.DisplayStatus(StatusAction.Write, "Attempting to connect to NOAH: Done!");
                  PRIBELIOView.DisplayCircle( false );
                  NoahConnectInProgress = false;
                    // Notifications are subscribed only after a successful connect, and a new
                    // handler is added on each successful connect.
                    moduleAPI.EventPublisher.Notify += new EventHandler(EventPublisher_Notify);
                    Program.View.NoahConnected = true;
                    // If a patient is already set in Noah, use this patient
                    if (moduleAPI != null)
                    {
                        // An existing Noah patient is kept; only when none is set, and setPatient
                        // asks for it, is the user asked to pick one.
                        if (moduleAPI.CurrentPatient != null)
                        {
                            // An OldPatientSet refresh is requested for the patient NOAH already
                            // has, and the user is not asked to choose one.
                            newSessionData = (int)NoahUpdateState.OldPatientSet;
                        }
                        else if (setPatient && Program.Noah.SetPatientInNoah())
                        {
                            // A patient chosen through NOAH starts with no unsaved application
                            // data.
                            Program.m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
                        }
                    }
                }
            }
            catch (System.InvalidOperationException ex)
            {
                // Catches exceptions thrown on this thread while waiting or reporting. Exceptions
                // from Connect itself are caught in bgWorker_DoWork and arrive here only as myCR
                // values.
                PRIBELIOView.DisplayStatus(StatusAction.Append, ": Failed!");
                PRIBELIOView.DisplayCircle( false );
                NoahConnectInProgress = false;
                MessageBox.Show(Program.AppName + " was unable to connect to NOAH. Please verify that another module of the same type is not already connected." + "\n\nInner exception: " + ex.Message, 
                                Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            catch (Exception ex)
            {
                PRIBELIOView.DisplayStatus(StatusAction.Append, ": Failed!");
                PRIBELIOView.DisplayCircle( false );
                NoahConnectInProgress = false;
                MessageBox.Show(Program.AppName + " was unable to connect to NOAH.\n\nInner exception: " + ex.Message, 
                                Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        /// <summary>
        /// Acts only when the view is marked connected. Setting moduleAPI to null makes the next
        /// access build a fresh API object. If Disconnect throws, the view keeps its connected flag
        /// and the error is shown.
        /// </summary>
        public void DisconnectFromNoah()
        {
            try
            {
                if (Program.View.NoahConnected == true)
                {
                    moduleAPI.Disconnect();
                    Program.View.NoahConnected = false;
                    moduleAPI = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while attempting to disconnect.\n\nInner error:\n" + ex.Message,
                                 Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        /// <summary>
        /// Handles NOAH notifications and sends UI work through Program.View.Invoke. Most handled
        /// cases set newSessionData, show a message and switch to the Noah tab. Action cases first
        /// look up the action by ID and skip it when the lookup finds nothing or when its
        /// LastModifiedDate equals the last one handled.
        /// </summary>
        private void EventPublisher_Notify(object sender, EventArgs e)
        {
            try
            {
                NotifyEventArgs notEvent = e as NotifyEventArgs;
                
                if (notEvent != null)
                {
                    switch (notEvent.Notification)
                    {
                        // These notification types are received but cause no change here.
                        case NotificationType.PreviewPatient: //2
                        case NotificationType.DialogShown: //7
                        case NotificationType.DialogHid: //8
                        case NotificationType.PreviewPatientCanceled: //9
                        case NotificationType.PreviewPatientEnded: //10
                        case NotificationType.FilterActivated: //14
                        case NotificationType.FilterDeactivated: //15
                        case NotificationType.PatientUnseleted: //16
                        case NotificationType.Metadata: //28
                            break;

                        #region Disconnect
                        case NotificationType.Disconnect: //25
                                                          // NOAH or another module has directed us to disconnect.
                            Program.View.Invoke((System.Action)(() =>
                                {
                                    // Invoke blocks until the message is dismissed, so the
                                    // disconnect below happens only after the user has seen the
                                    // notice.
                                    MessageBox.Show("NOAH has directed " + Program.AppName + " to disconnect. Disconnecting now!", Program.AppName + " - NOAH",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }));
                            // After disconnecting, an ActionData refresh is requested and the Noah
                            // tab is shown.
                            DisconnectFromNoah();
                            newSessionData = (int)NoahUpdateState.ActionData;
                            Program.View.Invoke((System.Action)(() =>
                            {
                                Program.View.SelectTab(TabType.Noah);
                            }));
                            break;
                        #endregion

                        #region Patient
                        case NotificationType.ActivePatient:    //18
                            {
                                string msg ;
                                // The message includes the new patient's ID and name, or says that
                                // no patient is selected. In both cases an OldPatientSet refresh
                                // is requested.
                                if (moduleAPI.CurrentPatient != null)
                                {
                                    msg = string.Format("Patient changed to ID {0} {1}, {2}.\n\nThe most recent session will be loaded.",
                                                        moduleAPI.CurrentPatient.Id, moduleAPI.CurrentPatient.LastName, moduleAPI.CurrentPatient.FirstName);
                                }
                                else
                                {
                                    msg = "No patient is selected in NOAH";
                                }
                                newSessionData = (int)NoahUpdateState.OldPatientSet;
                                Program.View.Invoke((System.Action)(() =>
                                    {
                                        MessageBox.Show(msg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        // The dirty flag is set inside the Invoke delegate, so it
                                        // changes on the view's thread together with the tab
                                        // switch.
                                        DirtyPatientData = true;
                                        Program.View.SelectTab(TabType.Noah);
                                    }));

                            }
                            break;
                        #endregion Patient

                        #region Actions
                        case NotificationType.UpdateAction: //6
                            {
                                // Searches the current patient's sessions for the action ID. A
                                // null result, for example when no patient is set, skips the
                                // notification without any message.
                                Himsa.Noah.Modules.Action ac = GetActionFromID(notEvent.ActionId);
                                // Two notifications that report the same LastModifiedDate are
                                // shown only once. Because the value is shared by all action
                                // cases, a different action with the same timestamp is also
                                // skipped.
                                if ((ac != null) && (lastUpdateTime != ac.LastModifiedDate))
                                {
                                    string msg = "Action ID " + notEvent.ActionId.ToString() + " was updated.\n\n";
                                    if ((ac.Module != null) && !String.IsNullOrEmpty(ac.Module.Name))
                                        msg = "Action ID " + notEvent.ActionId.ToString() + " was updated by" + ac.Module.Name + ".\n\n";
                                    // Audiogram actions get an extra line saying new audiometric
                                    // data is available.
                                    if (ac.DataType.Code == NoahCodes.dtcAudiogram) // Audiogram
                                    { msg = msg + "New audiometric data is now available due to this update.\n\n"; }
                                    // When the updated action or its session is the one currently
                                    // loaded, the user is told that the loaded data was kept. For
                                    // a journal entry this sentence is left out.
                                    if ((selectedActionID == notEvent.ActionId) || (selectedSessionID == notEvent.SessionId))
                                    { // This action was loaded; do not use the updated data unless it was a journal entry
                                        if (ac.DataType.Code != NoahCodes.dtcJournalEntry) msg = msg + "The action was loaded previously and is not being overwritten. You may re-load it from the NOAH tab.";
                                    }
                                    newSessionData = (int)NoahUpdateState.ActionData;

                                    Program.View.Invoke((System.Action)(() =>
                                        {
                                            MessageBox.Show(msg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                            Program.View.SelectTab(TabType.Noah);
                                        }));

                                    // Recorded after the message, so the next notification with
                                    // this timestamp is ignored.
                                    lastUpdateTime = ac.LastModifiedDate;
                                }
                            }
                            break;
                        // Follows the same lookup, message, refresh and timestamp pattern as
                        // UpdateAction, without the note about loaded data.
                        case NotificationType.AddAction: //1
                            {
                                Himsa.Noah.Modules.Action ac = GetActionFromID(notEvent.ActionId);
                                if ((ac != null) && (lastUpdateTime != ac.LastModifiedDate))
                                {
                                    string msg = "A new action with ID " + notEvent.ActionId.ToString() + " was added.\n\n";
                                    if ((ac.Module != null) && !String.IsNullOrEmpty(ac.Module.Name))
                                        msg = "A new action with ID " + notEvent.ActionId.ToString() + " was added by" + ac.Module.Name + ".\n\n";
                                    if (ac.DataType.Code == NoahCodes.dtcAudiogram) //Audiogram
                                        msg = msg + "New audiometric data is now available.";
                                    newSessionData = (int)NoahUpdateState.ActionData;


                                    Program.View.Invoke((System.Action)(() =>
                                    {
                                        MessageBox.Show(msg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        Program.View.SelectTab(TabType.Noah);
                                    }));

                                    lastUpdateTime = ac.LastModifiedDate;
                                }
                            }
                            break;
                        // Same pattern for a purged action. No audiogram note is added.
                        case NotificationType.PurgeAction:  //4
                            {
                                Himsa.Noah.Modules.Action ac = GetActionFromID(notEvent.ActionId);
                                if ((ac != null) && (lastUpdateTime != ac.LastModifiedDate))
                                {
                                    string msg = "Action ID " + notEvent.ActionId.ToString() + " was purged.";
                                    if ((ac.Module != null) && !String.IsNullOrEmpty(ac.Module.Name))
                                        msg = "Action ID " + notEvent.ActionId.ToString() + " was puged by" + ac.Module.Name + ".\n\n";
                                    newSessionData = (int)NoahUpdateState.ActionData;

                                    Program.View.Invoke((System.Action)(() =>
                                    {
                                        MessageBox.Show(msg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        Program.View.SelectTab(TabType.Noah);
                                    }));
                                    lastUpdateTime = ac.LastModifiedDate;
                                }
                            }
                            break;
                        // Same pattern for a removed action.
                        case NotificationType.RemoveAction: //3
                            {
                                Himsa.Noah.Modules.Action ac = GetActionFromID(notEvent.ActionId);
                                if ((ac != null) && (lastUpdateTime != ac.LastModifiedDate))
                                {
                                    string msg = "Action ID " + notEvent.ActionId.ToString() + " was removed.";
                                    if ((ac.Module != null) && !String.IsNullOrEmpty(ac.Module.Name))
                                        msg = "Action ID " + notEvent.ActionId.ToString() + " was removed by" + ac.Module.Name + ".\n\n";
                                    newSessionData = (int)NoahUpdateState.ActionData;

                                    Program.View.Invoke((System.Action)(() =>
                                    {
                                        MessageBox.Show(msg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        Program.View.SelectTab(TabType.Noah);
                                    }));
                                    lastUpdateTime = ac.LastModifiedDate;
                                }
                            }
                            break;
                        // Same pattern for a restored action.
                        case NotificationType.RestoreAction:    //5
                            {
                                Himsa.Noah.Modules.Action ac = GetActionFromID(notEvent.ActionId);
                                if ((ac != null) && (lastUpdateTime != ac.LastModifiedDate))
                                {
                                    string msg = "Action ID " + notEvent.ActionId.ToString() + " was restored.";
                                    if ((ac.Module != null) && !String.IsNullOrEmpty(ac.Module.Name))
                                        msg = "Action ID " + notEvent.ActionId.ToString() + " was restored by" + ac.Module.Name + ".\n\n";
                                    newSessionData = (int)NoahUpdateState.ActionData;

                                    Program.View.Invoke((System.Action)(() =>
                                    {
                                        MessageBox.Show(msg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        Program.View.SelectTab(TabType.Noah);
                                    }));
                                    lastUpdateTime = ac.LastModifiedDate;
                                }
                            }
                            break;
                        #endregion Actions

                        #region Session                         
                        // Session notifications do not look up anything. They always show the
                        // session ID and request an ActionData refresh.
                        case NotificationType.AddSession: //11
                            {
                                string msg = "A new session with ID " + notEvent.SessionId.ToString() + " was added.";
                                newSessionData = (int)NoahUpdateState.ActionData;

                                Program.View.Invoke((System.Action)(() =>
                                {
                                    MessageBox.Show(msg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    Program.View.SelectTab(TabType.Noah);
                                }));
                            }
                            break;
                        // A removed session is handled exactly like an added one, apart from the
                        // message text.
                        case NotificationType.RemoveSession: //12
                            {
                                string msg = "Session ID " + notEvent.SessionId.ToString() + " was removed.";
                                newSessionData = (int)NoahUpdateState.ActionData;

                                Program.View.Invoke((System.Action)(() =>
                                {
                                    MessageBox.Show(msg, Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    Program.View.SelectTab(TabType.Noah);
                                }));
                            }
                            break;
                        #endregion Session

                        #region Demographics
                        case NotificationType.Demographics: //13
                            // Worked example: if lastUpdateTime is 10:00:00, a Demographics notice
                            // at 10:00:04 is ignored and one at 10:00:06 is applied.
                            // lastUpdateTime can also hold an action's LastModifiedDate, so the
                            // gate measures from that as well.
                            if (DateTime.Now > lastUpdateTime.AddSeconds(5))
                            { // Prevent another ALBETEC instance from triggering the otherwise unnecessary update
                                // Copies the same demographic fields as SetNewNoahPatientAndUser.
                                // It reads CurrentPatient without a null check, so an exception
                                // here ends in the catch below.
                                Program.Doc.fileData.sCustomerID = moduleAPI.CurrentPatient.Id.ToString();
                                Program.Doc.fileData.sCustomerFirstName = moduleAPI.CurrentPatient.FirstName;
                                Program.Doc.fileData.sCustomerMiddleName = moduleAPI.CurrentPatient.MiddleName;
                                Program.Doc.fileData.sCustomerLastName = moduleAPI.CurrentPatient.LastName;
                                Program.Doc.fileData.sCustomerBirthDate = moduleAPI.CurrentPatient.BirthDate.ToShortDateString();
                                Program.Doc.fileData.sCustomerGender = GetNoahGender(moduleAPI.CurrentPatient.Gender);// 1 is male, 2 is female
                                newSessionData = (int)NoahUpdateState.ActionData;


                                Program.View.Invoke((System.Action)(() =>
                                    {
                                        MessageBox.Show("Patient information was updated", Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        Program.View.SetTextBoxesAndEnables();
                                        Program.View.SelectTab(TabType.Noah);
                                    }));
                                // Stores the local time at which the update was applied, which
                                // starts a new five-second gate.
                                lastUpdateTime = System.DateTime.Now;
                            }
                            break;
                        #endregion

                        #region Module
                        // An IMC launch only triggers the language check. Nothing else changes.
                        case NotificationType.LaunchViaIMC: //17
                            {
                                if (moduleAPI.LanguageId != 1033) // English (United States)
                                    {
                                    Program.View.Invoke((System.Action)(() =>
                                        {
                                            MessageBox.Show("This module does not support languages other than English (United States)", Program.AppName + " - NOAH",
                                                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        }));
                                    }
                            }
                            break;
                        #endregion
                        default:
                            break;
                    }// End of switch (notEvent.Notification)
                } // End of if (notEvent != null)
            }
            catch (Exception ex)
            {
                // Exceptions raised in any case end here and are reported from the notification
                // thread, not through Program.View.Invoke.
                MessageBox.Show("An error occurred while responding to a notification from NOAH.\n\nInner error\n" + ex.Message,
                                 Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        /// <summary>
        /// Maps NOAH's numeric gender to the strings stored in the document: 1 gives MALE and 2
        /// gives FEMALE. Any other value, for example 0 or 3, gives NONE.
        /// </summary>
        private string GetNoahGender(short index)
        {
            string gender = "NONE";
            switch (index)
            {
                case 1:
                    gender = "MALE";
                    break;
                case 2:
                    gender = "FEMALE";
                    break;
                default:
                    gender = "NONE";
                    break;
            }
            return gender;
        }
        public void SetNewNoahPatientAndUser()
        {
            // Reinitialize the audiometric information for NOAH - MAINTAIN THE SAME CALLS FOR SENDING NOAH DATA!!!!
            Program.Doc.hearingAid[0] = new HearingAid(WeldeTec.ZH.NoProduct, 0);
            // Both sides are reset to a hearing aid with no product: index 0 is the left side and
            // 1 the right, matching the side order used everywhere else in this class.
            Program.Doc.hearingAid[1] = new HearingAid(WeldeTec.ZH.NoProduct, 1);
            Program.Doc.hearingAidModel[0] = new HearingAidModel(Program.Doc.hearingAid[0]);
            Program.Doc.hearingAidModel[1] = new HearingAidModel(Program.Doc.hearingAid[1]);
            // Defaults are applied after the new objects exist, because the calls work on the
            // hearing aids just created.
            Program.Doc.SetHearingAidDefaults(0, false, true);
            Program.Doc.SetHearingAidDefaults(1, false, true);
            Program.Doc.SetMedrxDataDefaults(0);
            Program.Doc.SetMedrxDataDefaults(1);

            // All 16 PTA audiogram slots per side are set to Int32.MinValue, which the code uses
            // as its "no value" marker.
            for (int i = 0; i < 16; i++)
            {
                Program.Doc.hearingAid[0].ptaAudiogram[i] = Int32.MinValue;
                Program.Doc.hearingAid[1].ptaAudiogram[i] = Int32.MinValue;
            }

            // create a patient data structure based on the info in the current NOAH patient
            if (moduleAPI != null)
            {
                if (moduleAPI.CurrentPatient != null)
                {
                    // Only the patient fields are overwritten here. Other fileData fields keep
                    // whatever the previous patient left in them.
                    Program.Doc.fileData.sCustomerID = moduleAPI.CurrentPatient.Id.ToString();
                    Program.Doc.fileData.sCustomerFirstName = moduleAPI.CurrentPatient.FirstName;
                    Program.Doc.fileData.sCustomerMiddleName = moduleAPI.CurrentPatient.MiddleName;
                    Program.Doc.fileData.sCustomerLastName = moduleAPI.CurrentPatient.LastName;
                    Program.Doc.fileData.sCustomerBirthDate = moduleAPI.CurrentPatient.BirthDate.ToShortDateString();
                    Program.Doc.fileData.sCustomerGender = GetNoahGender(moduleAPI.CurrentPatient.Gender);// 1 is male, 2 is female
                }
                else
                {
                    // Without a current patient the whole FileData is replaced, so the user's name
                    // written below lands in this new blank object.
                    Program.Doc.fileData = new PRIBELIODoc.FileData();
                }

                if (moduleAPI.CurrentUser != null)
                {
                    // NOAH's user name is stored as the first name of the healthcare user. No
                    // other user field is copied.
                    Program.Doc.fileData.sHCFirstName = moduleAPI.CurrentUser.Name;
                }
                // The view is refreshed only while an API object exists, which the moduleAPI
                // getter guarantees.
                Program.View.SetTextBoxesAndEnables();
            }
        }
        /// <summary>
        /// Merges loaded NOAH data into the document. The fitting file loads first, the audiogram
        /// overlays it only when it is newer, and the result is saved to the data file and reloaded
        /// so the document and the file match. Both availability flags and the fitting date are
        /// reset afterwards. Nothing happens without a current patient.
        /// </summary>
        private void SetNewPatientData()
        {
            //protects against exception if we've lost noah connection
            if ((moduleAPI != null) && (moduleAPI.CurrentPatient != null))
            {
                if (fittingAvailable == true)
                {
                    // Loads the blob that LoadFittingFromAction wrote to this file. The flag is
                    // cleared so the same fitting is not loaded twice.
                    Program.View.LoadFile(AppConst.PRIBELIO_NOAH_DATA_FILE, false, false);
                    fittingAvailable = false;
                }
                // Worked example: a fitting created at 09:00 and an audiogram at 10:00 means the
                // audiogram is applied over the fitting. An audiogram at 08:00 is skipped. If no
                // fitting was loaded, lastFittingDateTime is still the sentinel, so any audiogram
                // counts as newer.
                if ((audiogramAvailable == true) && (lastAudiogramDateTime > lastFittingDateTime) )
                {
              // The "d" format writes the audiogram date as a short date in the current culture.
              Program.Doc.fileData.sAudiogramDate = lastAudiogramDateTime.ToString("d");
              // Tone and speech fields are reset before copying, so values missing from the NOAH
              // data do not survive from the previous audiogram.
              Program.Doc.SetMedrxDataDefaults(0);
              Program.Doc.SetMedrxDataDefaults(1);

              // The PTA slots are cleared again, as in SetNewNoahPatientAndUser, before the new
              // tone data arrives.
              for (int i = 0; i < 16; i++)
                {
                Program.Doc.hearingAid[0].ptaAudiogram[i] = Int32.MinValue;
                Program.Doc.hearingAid[1].ptaAudiogram[i] = Int32.MinValue;
                }
              //if speech data is available, use it, otherwise nothing changes
              for (int side = 0; side < 2; side++)
                {
                        PRIBELIODoc.MedRxData medRX = Program.Doc.medRx[side];
                        PRIBELIODoc.MedRxData NoahMedRx = this.NoahAudData[side];
                        // Each copy takes its length from the NOAH array, so the document's array
                        // must be at least as long. Values are copied element by element into the
                        // existing document arrays.
                        Array.Copy(NoahMedRx.naAirConductionData_11s125, medRX.naAirConductionData_11s125, NoahMedRx.naAirConductionData_11s125.Length);
                        Array.Copy(NoahMedRx.saAirConductionDataType_11s125, medRX.saAirConductionDataType_11s125, NoahMedRx.saAirConductionDataType_11s125.Length);
                        Array.Copy(NoahMedRx.nBoneCondData_11inc125, medRX.nBoneCondData_11inc125, NoahMedRx.nBoneCondData_11inc125.Length);
                        Array.Copy(NoahMedRx.sBoneCondDataType_11inc125, medRX.sBoneCondDataType_11inc125, NoahMedRx.sBoneCondDataType_11inc125.Length);
                        Array.Copy(NoahMedRx.naUCL_ToneData_11inc125, medRX.naUCL_ToneData_11inc125, NoahMedRx.naUCL_ToneData_11inc125.Length);
                        Array.Copy(NoahMedRx.saUCL_ToneDataType_11inc125, medRX.saUCL_ToneDataType_11inc125, NoahMedRx.saUCL_ToneDataType_11inc125.Length);
                        Array.Copy(NoahMedRx.naMCL_ToneData_11inc125, medRX.naMCL_ToneData_11inc125, NoahMedRx.naMCL_ToneData_11inc125.Length);
                        Array.Copy(NoahMedRx.saMCL_ToneDataType_11inc125, medRX.saMCL_ToneDataType_11inc125, NoahMedRx.saMCL_ToneDataType_11inc125.Length);

                        // For each of the 11 points, a UCL or MCL type string containing "N" turns
                        // that point's value into Int32.MinValue, the no-value marker.
                        for (int i = 0; i < 11; i++)
                        {
                            if (!String.IsNullOrEmpty(medRX.saUCL_ToneDataType_11inc125[i]) && (medRX.saUCL_ToneDataType_11inc125[i].Contains("N") == true)) medRX.naUCL_ToneData_11inc125[i] = Int32.MinValue;
                            if (!String.IsNullOrEmpty(medRX.saMCL_ToneDataType_11inc125[i]) && (medRX.saMCL_ToneDataType_11inc125[i].Contains("N") == true)) medRX.naMCL_ToneData_11inc125[i] = Int32.MinValue;
                        }

                        // Speech scores are overwritten only when NOAH supplied a non-empty value.
                        // Otherwise the defaults set above remain.
                        if (!String.IsNullOrEmpty(NoahMedRx.sDS_AidedLevel)) medRX.sDS_AidedLevel = NoahMedRx.sDS_AidedLevel;
                        if (!String.IsNullOrEmpty(NoahMedRx.sDS_AidedScorePercentCorrect)) medRX.sDS_AidedScorePercentCorrect = NoahMedRx.sDS_AidedScorePercentCorrect;
                        if (!String.IsNullOrEmpty(NoahMedRx.sDS_AidedNumberOfTotalWords)) medRX.sDS_AidedNumberOfTotalWords = NoahMedRx.sDS_AidedNumberOfTotalWords;
                        if (!String.IsNullOrEmpty(NoahMedRx.sDS_UnaidedLevel)) medRX.sDS_UnaidedLevel = NoahMedRx.sDS_UnaidedLevel;
                        if (!String.IsNullOrEmpty(NoahMedRx.sDS_UnaidedScorePercentCorrect)) medRX.sDS_UnaidedScorePercentCorrect = NoahMedRx.sDS_UnaidedScorePercentCorrect;
                        if (!String.IsNullOrEmpty(NoahMedRx.sDS_UnaidedNumberOfTotalWords)) medRX.sDS_UnaidedNumberOfTotalWords = NoahMedRx.sDS_UnaidedNumberOfTotalWords;
                        // Binaural values are always read from slot 0 and written to both sides.
                        // AudiogramHandleAll parses the binaural data identically for each ear.
                        if (!String.IsNullOrEmpty(NoahAudData[0].sBothDS_AidedLevel)) medRX.sBothDS_AidedLevel = NoahAudData[0].sBothDS_AidedLevel;
                        if (!String.IsNullOrEmpty(NoahAudData[0].sBothDS_AidedScorePercentCorrect)) medRX.sBothDS_AidedScorePercentCorrect = NoahAudData[0].sBothDS_AidedScorePercentCorrect;
                        if (!String.IsNullOrEmpty(NoahAudData[0].sBothDS_AidedNumberOfTotalWords)) medRX.sBothDS_AidedNumberOfTotalWords = NoahAudData[0].sBothDS_AidedNumberOfTotalWords;
                        if (!String.IsNullOrEmpty(NoahAudData[0].sBothDS_UnaidedLevel)) medRX.sBothDS_UnaidedLevel = NoahAudData[0].sBothDS_UnaidedLevel;
                        if (!String.IsNullOrEmpty(NoahAudData[0].sBothDS_UnaidedScorePercentCorrect)) medRX.sBothDS_UnaidedScorePercentCorrect = NoahAudData[0].sBothDS_UnaidedScorePercentCorrect;
                        if (!String.IsNullOrEmpty(NoahAudData[0].sBothDS_UnaidedNumberOfTotalWords)) medRX.sBothDS_UnaidedNumberOfTotalWords = NoahAudData[0].sBothDS_UnaidedNumberOfTotalWords;
                        if (!String.IsNullOrEmpty(NoahMedRx.sMCL)) medRX.sMCL = NoahMedRx.sMCL;
                        if (!String.IsNullOrEmpty(NoahMedRx.sUCL)) medRX.sUCL = NoahMedRx.sUCL;
                        if (!String.IsNullOrEmpty(NoahMedRx.sSRT_Level)) medRX.sSRT_Level = NoahMedRx.sSRT_Level;
                        if (!String.IsNullOrEmpty(NoahMedRx.sSRT_ScorePercentCorrect)) medRX.sSRT_ScorePercentCorrect = NoahMedRx.sSRT_ScorePercentCorrect;
                    }
                    // The audiogram date returns to the sentinel, so the next audiogram compares
                    // as newer.
                    audiogramAvailable = false;
                    lastAudiogramDateTime = new DateTime(1900, 01, 01);

                }
                // Resetting to 1900-01-01 makes any later audiogram count as newer on the next
                // load; an audiogram older than the fitting is dropped with it.
                audiogramAvailable = false;
                // Resetting the fitting date lets a later audiogram be applied even without a new
                // fitting.
                lastFittingDateTime = new DateTime(1900, 01, 01);
                // The save must come before the reload so the file holds the merged document and
                // not the raw fitting blob.
                Program.View.SaveFile(AppConst.PRIBELIO_NOAH_DATA_FILE);
                Program.View.LoadFile(AppConst.PRIBELIO_NOAH_DATA_FILE, false, false);
            }
        }

        /// <summary>
        /// Finds the session with the given ID among the current patient's sessions, loads its
        /// audiograms and own fittings, and merges them into the document. SetNewPatientData runs
        /// even when nothing loadable was found. An unknown ID, or no patient, returns false and
        /// changes nothing.
        /// </summary>
        public bool LoadSession(int ID)
        {
            bool retVal = false;
            try
            {
                if ((moduleAPI != null) && (moduleAPI.CurrentPatient != null))
                {
                    foreach (Session aS in moduleAPI.CurrentPatient.Sessions)
                    {
                        if (aS.Id == ID)
                        {
                            // RetrieveSessionData catches its own exceptions and returns false.
                            // The merge and the exit value below still run in that case.
                            retVal = RetrieveSessionData(aS);
                            SetNewPatientData();
                            Program.m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
                            break;
                        }
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to load a session from NOAH.\n\nInner error:\n" + ex.Message,
                                Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }
        }
        /// <summary>
        /// Only audiogram actions are read. Formats 100 to 299 are converted to format 500 by NOAH
        /// before parsing, 500 and 502 are parsed as they are, and any other format is ignored.
        /// </summary>
        private void LoadAudiogramFromAction(Himsa.Noah.Modules.Action action)
        {
            if (action.DataType.Code == NoahCodes.dtcAudiogram) // Audiogram
            {
                byte[] buffer;
                buffer = action.GetPublicData();
                if (action.DataType.Format >= 100 && action.DataType.Format <= 299)
                {
                    Himsa.Noah.Modules.Action data500 = action.ConvertData(500);
                    buffer = data500.GetPublicData();
                    // A conversion that returns no data ends the method, leaving NoahAudData and
                    // the flags unchanged.
                    if (buffer == null)
                        return;
                }
                else if (!(action.DataType.Format == 500 || action.DataType.Format == 502))
                    return;
                if (writeXmlToFile == true)
                {   // Write the message to disk for Support Diagnostics
                    string xmlPath = Path.Combine(AppConst.PRIBELIO_DLL_FOLDER, "ConvertedData.xml");
                    // Overwrites the same file on each call, so it holds only the most recently
                    // loaded audiogram.
                    File.WriteAllBytes(xmlPath, buffer);
                }
                // Parsing comes before the flags, so an exception during parsing leaves
                // audiogramAvailable and the date unchanged.
                AudiogramHandleAll(buffer);
            // The creation date of the action, not of the conversion, is what SetNewPatientData
            // compares with the fitting date.
            lastAudiogramDateTime = action.CreateDate;
            audiogramAvailable = true;
            }
        }

        /// <summary>
        /// Accepts only this module's left or right Fitting actions. It writes their private data
        /// over the NOAH data file and records the creation date. When several fittings are loaded
        /// in a row, each overwrites the file, so the last one processed is the one used.
        /// </summary>
        private void LoadFittingFromAction(Himsa.Noah.Modules.Action action)
        {
            // Only load fitting data that was created by this module (ModuleId is Noah's ModuleId)
            if ((action.DataType.Code != NoahCodes.dtcJournalEntry) && (action.ModuleId == FittingModuleID))
            {   // DataTypeCodes 131 and 132 indicate a Fitting action in NOAH
                if ((action.DataType.Code == NoahCodes.dtcHIFitting_L) || (action.DataType.Code == NoahCodes.dtcHIFitting_R))
                {
                    byte[] buffer = action.GetPrivateData();

                    if (buffer != null)
                    {
                        // Handled an issue wherein buffer was [0 0 0 0]
                        if (buffer.Length > 10)
                        {
                            File.WriteAllBytes(AppConst.PRIBELIO_NOAH_DATA_FILE, buffer);
                            lastFittingDateTime = action.CreateDate;
                            fittingAvailable = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Walks every action of the session. Each audiogram overwrites NoahAudData, so the last
        /// one in the collection wins. It returns true when at least one audiogram or one action of
        /// this module was seen, even if that action held nothing loadable.
        /// </summary>
        private bool RetrieveSessionData(Session theSession)
        {
            bool retVal = false;
            try
            {
                foreach (Himsa.Noah.Modules.Action theAction in theSession.Actions)
                {

                    if (theAction.DataType.Code == NoahCodes.dtcAudiogram) // Audiogram
                    {
                        LoadAudiogramFromAction(theAction);
                        selectedSessionID = theSession.Id;
                        retVal = true;
                    }
                    else if (theAction.ModuleId == FittingModuleID)// Fitting Session
                    {
                        LoadFittingFromAction(theAction);
                        selectedSessionID = theSession.Id;//Used to keep track of what is position of selected column
                        retVal = true;
                    }
                    
                }
                return retVal;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to load an action from NOAH.\n\nInner error:\n" + ex.Message,
                                 Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }
        }
        /// <summary>
        /// A linear search over all of the current patient's sessions and actions. The first match
        /// is returned. The result is null when there is no current patient or the ID is not found.
        /// </summary>
        private Himsa.Noah.Modules.Action GetActionFromID(int ID)
        {
            if ((moduleAPI != null) && (moduleAPI.CurrentPatient != null))
            {
                foreach (Session aS in moduleAPI.CurrentPatient.Sessions)
                {
                    foreach (Himsa.Noah.Modules.Action theAction in aS.Actions)
                    {
                        if (theAction.Id == ID)
                        {
                            return theAction;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Loads a single action by ID from any session of the current patient. Audiograms and
        /// fittings are loaded and merged, and the action is remembered as selected. Other action
        /// types return false before SetNewPatientData, so the document is untouched. Errors are
        /// shown and the method returns false.
        /// </summary>
        public bool LoadAction(int ID)
        {
            try
            {
                //Attempt to find requested action and update data based on type of action found
                if ((moduleAPI != null) && (moduleAPI.CurrentPatient != null))
                {
                    foreach (Session aS in moduleAPI.CurrentPatient.Sessions)
                    {
                        foreach (Himsa.Noah.Modules.Action theAction in aS.Actions)
                        {
                            if (theAction.Id == ID)
                            {
                                if (theAction.DataType.Code == NoahCodes.dtcAudiogram)
                                {
                                    LoadAudiogramFromAction(theAction);
                                }
                                else if ((theAction.ModuleId == FittingModuleID && theAction.DataType.Code == NoahCodes.dtcHIFitting_L) || (theAction.DataType.Code == NoahCodes.dtcHIFitting_R))
                                {
                                    LoadFittingFromAction(theAction);
                                }
                                else
                                    return false;

                                // The merge runs before the ID is stored, so an exception while
                                // merging leaves selectedActionID at its previous value.
                                SetNewPatientData();
                                selectedActionID = theAction.Id;
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while loading the action.\n\nInner error message:\n" + ex.Message,
                                 Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }
        }
        /// <summary>
        /// Writes journal text to NOAH. An ID of Int32.MinValue creates a new journal action in the
        /// current session. Any other ID edits that action, which must be in the current session,
        /// not just in any session of the patient. The text is encoded with Encoding.Default, and
        /// IterateThroughPatientObjects decodes it with the same encoding.
        /// </summary>
        public void AddJournalActionToNoah(string rtf, int ID)
        {
            try
            {
                Himsa.Noah.Modules.Action theAction = null;
                if ((moduleAPI != null) && (moduleAPI.CurrentSession != null))
                {
                    // Int32.MinValue is the marker for "create a new entry". Any other value is
                    // treated as the ID of an existing action.
                    if (ID != Int32.MinValue)
                    {
                        foreach (Himsa.Noah.Modules.Action ac in moduleAPI.CurrentSession.Actions)
                        {
                            if (ac.Id == ID)
                            {//Display journal text
                                theAction = ac;
                                break;
                            }
                        }
                        // When no action in the current session matches, the method stops before
                        // any write and leaves the exit value and refresh state unchanged.
                        if (theAction == null)
                        {
                            MessageBox.Show("The action to be edited could not be found", Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            return;
                        }
                        theAction.SetPublicData(Encoding.Default.GetBytes(rtf));
                        MessageBox.Show(String.Format("Updated Action with ID = {0}", theAction.Id), Program.AppName + " - NOAH",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else //Add new journal action
                    {
                        // The new action carries the journal data type code with standard format
                        // and no extension, and a description built from the company and
                        // application names.
                        theAction = new Himsa.Noah.Modules.Action
                        {
                            DataType = new DataType
                            {
                                Code = NoahCodes.dtcJournalEntry,	// Code for journal entries (shows as "custom" in Noah)
                                Format = 0,		// Always Standard format
                                FormatExt = 0	// Always clear (no extension)
                            },
                            Description = Program.CompanyShortName + " " + Program.AppName + " Fitting"
                        };
                        // Each new journal entry gets its own ActionGroup set to the current time,
                        // separate from any group used by AddActionToNoah.
                        theAction.ActionGroup = System.DateTime.Now;
                        theAction.SetPublicData(Encoding.Default.GetBytes(rtf));
                        int newActionID;
                        // Add returns the ID that NOAH assigns, which is shown to the user.
                        newActionID = moduleAPI.CurrentSession.Actions.Add(theAction);

                        MessageBox.Show(String.Format("Added Action with ID = {0}", newActionID), Program.AppName + " - NOAH",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    // Both paths, edit and add, mark the data as saved and request the
                    // AddActionStop refresh.
                    Program.m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
                    newSessionData = (int)NoahUpdateState.AddActionStop;
                }   //end of if ((moduleAPI != null) && (moduleAPI.CurrentSession != null))
            }   //end of try
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to add the journal entry to NOAH.\n\nInner error:\n" + ex.Message,
                                 Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Builds, without storing it, a Selection action for one side. Its public data is a small
        /// UTF-8 XML document whose root HearingInstrumentSelection has Version 500 and holds
        /// InstrumentTypeName and SerialNumber. ParseSelectionAction later reads the SerialNumber
        /// element back. Side 0 produces the left code and any other side the right code.
        /// </summary>
        private Himsa.Noah.Modules.Action AddSelectionAction(int side)
        {
            HearingAid pHA = Program.Doc.hearingAid[side];
            Himsa.Noah.Modules.Action retVal = new Himsa.Noah.Modules.Action
            {
                DataType = new Himsa.Noah.Modules.DataType
                {
                    Code = (side == 0) ? NoahCodes.dtcHISelection_L : NoahCodes.dtcHISelection_R, // L- or R-Selection
                    Format = (short)500 // Standard XML with HIMSA_500 "fitting" fusion applied
                },
                Description = ((side == 0) ? "Left " : "Right ") + "Selection"
            };

            // Create memory stream
            MemoryStream theStream = new MemoryStream();

            // Create XML writer
            XmlTextWriter rXMLWriter = new XmlTextWriter(theStream, Encoding.UTF8);

            // Open a document
            rXMLWriter.WriteStartDocument();

            // Open HearingInstrumentSelection TAG
            rXMLWriter.WriteStartElement("HearingInstrumentSelection", SelectionNameSpace);

            // HearingInstrumentSelection ATTRIBUTES
            rXMLWriter.WriteAttributeString("Version", "500");
            // The instrument name is the upper-case company name followed by the product
            // description for a supported aid. Otherwise it is a fixed "none selected" text.
            rXMLWriter.WriteStartElement("InstrumentTypeName");
            if (pHA.supported == true)
            {
                // Company name in all caps, followed by the product description
                rXMLWriter.WriteString(Program.CompanyShortName.ToUpper() + " " + pHA.product.description);
            }
            else
            {
                rXMLWriter.WriteString("No hearing instrument selected");
            }

            rXMLWriter.WriteEndElement(); //ends  InstrumentTypeName

            rXMLWriter.WriteStartElement("SerialNumber");
            // This serial number is what IterateThroughPatientObjects later compares through
            // selectedSerialNumbers to decide whether the next save needs a new Selection action.
            rXMLWriter.WriteString(pHA.serialNumber);
            rXMLWriter.WriteEndElement(); //ends SerialNumber
            // Close HearingInstrumentSelection tag
            rXMLWriter.WriteEndElement(); //ends HearingInstrumentSelection

            rXMLWriter.WriteEndDocument();
            // Close also closes the MemoryStream. ToArray still returns the written bytes from a
            // closed MemoryStream.
            rXMLWriter.Close();

            // Access array of bytes that contain XML (Action public data)
            byte[] buffer = theStream.ToArray();

            // Set the data into the Action
            if (buffer != null)
                retVal.SetPublicData(buffer);

            // Validation errors of type FormatException are swallowed here. AddActionToNoah
            // validates again before adding, and that second call is not guarded.
            try
            {
                // Call validate to attempt to catch any format errors before calling Noah, which can crash when it's passed unvalidated data
                retVal.ValidateData();
            }
            catch (System.FormatException)
            {
                // Ignore it and continue
            }

            return retVal;
        }
        /// <summary>
        /// Builds, without storing it, a Fitting action for one side. Its public XML holds only a
        /// DateOfAudiogram element set to today's date. The fitting itself is attached later by the
        /// caller as private data from GetPrivateBlobToSave.
        /// </summary>
        private Himsa.Noah.Modules.Action AddFittingAction(int side)
        {
            Himsa.Noah.Modules.Action retVal = new Himsa.Noah.Modules.Action
            {
                DataType = new Himsa.Noah.Modules.DataType
                {
                    Code = (side == 0) ? NoahCodes.dtcHIFitting_L : NoahCodes.dtcHIFitting_R, // L- or R-Fitting
                    Format = (short)500 // Standard XML with HIMSA_500 "fitting" fusion applied
                },
                Description = ((side == 0) ? "Left " : "Right ") + "Fitting"
            };

            // Create memory stream
            MemoryStream theStream = new MemoryStream();

            // Create XML writer
            XmlTextWriter rXMLWriter = new XmlTextWriter(theStream, Encoding.UTF8);

            // Open a document
            rXMLWriter.WriteStartDocument();

            // Open HearingInstrumentFitting TAG
            rXMLWriter.WriteStartElement("HearingInstrumentFitting", FittingNameSpace);

            // HearingInstrumentFitting ATTRIBUTES
            rXMLWriter.WriteAttributeString("Version", "500");

            //DateOfAudiogram
            rXMLWriter.WriteStartElement("DateOfAudiogram");
            // Worked example: on the fifteenth of March of any year this writes the year, then
            // "-03-15". The value is the current date, not the date of the loaded audiogram.
            rXMLWriter.WriteString(DateTime.Now.ToString("yyyy-MM-dd"));
            rXMLWriter.WriteEndElement(); //end DateOfAudiogram tag
            rXMLWriter.WriteEndElement(); //end HearingInstrumentFitting tag

            rXMLWriter.WriteEndDocument();
            rXMLWriter.Close();

            // Access array of bytes that contain XML (Action public data)
            byte[] buffer = theStream.ToArray();

            // Set the data into the Action
            if (buffer != null)
                retVal.SetPublicData(buffer);

            try
            {
                // Call validate to attempt to catch any format errors before calling Noah, which can crash when it's passed unvalidated data
                retVal.ValidateData();
            }
            catch (System.FormatException)
            {
                // Ignore it and continue
            }

            return retVal;
        }

        /// <summary>
        /// Returns the index in the current session of the first action this module created today
        /// with the given code, or -1 if there is none. It reads CurrentSession without a null
        /// check, so callers must make sure a session exists.
        /// </summary>
        private int FindUpdateableAction(short actionCode)
        {
            int retVal = -1;
            for (int i = 0; i < moduleAPI.CurrentSession.Actions.Count; i++)
            {
                Himsa.Noah.Modules.Action theAction = moduleAPI.CurrentSession.Actions[i];
                DateTime createDate = theAction.CreateDate;
                // Comparing only the date parts means an action from 23:59 yesterday is not
                // matched, while one from 00:01 today is.
                if ((createDate.Date == DateTime.Today.Date) && (theAction.ModuleId == FittingModuleID) && (theAction.DataType.Code == actionCode))
                {   // one of our own actions from earlier today
                    return i;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Writes the current document to the current session as up to four actions, in the order
        /// left selection, left fitting, right selection, right fitting. A Selection action is
        /// written only when the serial number differs from the last one stored in NOAH. A Fitting
        /// action is written only while there is unsaved data. Matching actions from today can be
        /// updated instead of added, after a single prompt.
        /// </summary>
        public void AddActionToNoah()
        {
            try
            {
                if ((moduleAPI != null) && (moduleAPI.CurrentSession != null))
                {
                    // One timestamp is shared by every action written in this call, so NOAH groups
                    // them together.
                    DateTime actionGroup = DateTime.Now;
                    int updateIndex = -1;
                    // Null means the user has not been asked yet. After the first prompt the same
                    // answer applies to every remaining action in this call.
                    bool? updateExisting = null;
                    DialogResult dr = DialogResult.No;
                    // The order matches the loop index 2 * side + kind: left selection, left
                    // fitting, right selection, right fitting.
                    short[] actionCodes = new short[] { NoahCodes.dtcHISelection_L, NoahCodes.dtcHIFitting_L, NoahCodes.dtcHISelection_R, NoahCodes.dtcHIFitting_R }; // L-Selection, L-Fitting, R-Selection, R-Fitting
                    Himsa.Noah.Modules.Action theAction = null;
                    bool dataAdded = false;
                    for (short side = 0; side < 2; side++)
                    {
                        for (short kind = 0; kind < 2; kind++)
                        {
                            if (kind == 0)
                            {   // Selection action, only when the serial number has changed
                                // The comparison is against the serial number parsed by the last
                                // IterateThroughPatientObjects. If that has not run, the stored
                                // value is null, so any non-null serial number produces a
                                // Selection action.
                                if (Program.Doc.hearingAid[side].serialNumber == selectedSerialNumbers[side])
                                    continue;
                                theAction = AddSelectionAction(side);
                                // Setting the exit value here also makes the fitting for the same
                                // side, and all later fittings, count as unsaved.
                                Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
                            }
                            else
                            {   // Fitting action, only when there is data to save
                                // A fitting is written only while there is unsaved data; once the
                                // first side's selection sets PRIBELIO_DATA_TO_SAVE, it stays set
                                // for the rest of the loop.
                                if (Program.m_exitValue == ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA)
                                    continue;
                                theAction = AddFittingAction(side);
                                // The private blob is the document saved to the NOAH data file and
                                // read back, the same format LoadFittingFromAction later writes
                                // out again.
                                theAction.SetPrivateData(GetPrivateBlobToSave());
                            }
                            theAction.ActionGroup = actionGroup;
                            dataAdded = true;
                            // The index 2 * side + kind picks the matching code. For example, side
                            // 1 and kind 0 give index 2, the right Selection code.
                            updateIndex = FindUpdateableAction(actionCodes[2 * side + kind]);
                            // The prompt appears only for the first action that has an updatable
                            // match today.
                            if ((updateIndex != -1) && !updateExisting.HasValue)
                            {
                                dr = MessageBox.Show("At least one action from earlier today can be updated with the new data.\n\nWould you like to update the records (YES) or add (NO) new ones?",
                                                     Program.AppName + " - NOAH", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                                updateExisting = (dr == DialogResult.Yes);
                            }
                            if ((updateIndex != -1) && (updateExisting == true))
                            {
                                // Update replaces the existing action's data, and continue skips
                                // validation and Add for this action.
                                moduleAPI.CurrentSession.Actions[updateIndex].Update(theAction);
                                continue;
                            }
                            // This validation is not guarded, so a FormatException jumps to the
                            // outer catch and the remaining actions are not written.
                            theAction.ValidateData();
                            moduleAPI.CurrentSession.Actions.Add(theAction);
                        }
                    }
                    // Writing any action clears the selected session and requests a session
                    // refresh. Otherwise the user is told there was nothing new and an ActionData
                    // refresh is requested.
                    if (dataAdded)
                    {
                        selectedSessionID = -1;
                        newSessionData = (int)NoahUpdateState.Session;
                    }
                    else
                    {
                        MessageBox.Show("There was no new data to save!", Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        newSessionData = (int)NoahUpdateState.ActionData;
                    }
                    // Reached after the loop in both outcomes, so the document counts as saved
                    // even when the user chose updates.
                    Program.m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
                }
                else
                {
                    // Shown when there is no current session, under the wording "patient not set".
                    MessageBox.Show("Unable to create action, patient not set");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to load add the action to NOAH.\n\nInner error:\n" + ex.Message,
                                 Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        /// <summary>
        /// Asks NOAH to show its main window and then pauses the calling thread for two seconds. An
        /// InvalidOperationException is taken to mean the connection is gone, and the view is
        /// marked disconnected.
        /// </summary>
        public void LaunchNOAHGUI()
        {
            if (moduleAPI != null)
            {
                try
                {
                    moduleAPI.StartNoahGUI();
                    Thread.Sleep(2000);
                }
                catch (System.InvalidOperationException)
                {
                    Program.View.NoahConnected = false;
                }
            }
        }
        /// <summary>
        /// Saves the document to the NOAH data file and returns that file's bytes. A read failure
        /// is shown and yields null. Exceptions from SaveFile itself are not caught here.
        /// </summary>
        private byte[] GetPrivateBlobToSave()
        {
            byte[] retVal = null;
            Program.View.SaveFile(AppConst.PRIBELIO_NOAH_DATA_FILE);
            try
            {
                retVal = File.ReadAllBytes(AppConst.PRIBELIO_NOAH_DATA_FILE);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while preparing data to add to NOAH.\n\nInner error:\n" + ex.Message,
                                 Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            return retVal;
        }
        /// <summary>
        /// Rebuilds NoahSessionData, the list of the current patient's actions shown to the user.
        /// It includes audiograms and journal entries from any module and this module's left and
        /// right fittings. Along the way it keeps the newest Selection action per side. Finally it
        /// sorts the rows by ActionID, largest first, and extracts the latest serial numbers from
        /// the two selection actions.
        /// </summary>
        public void IterateThroughPatientObjects()
        {
            try
            {
                // The table and journalEditable are reset before the connection check, so a
                // disconnected view ends up with an empty list.
                Program.Doc.NoahSessionData.Rows.Clear();
                journalEditable = false;
                if (!Program.View.NoahConnected)
                    return;
                if ((moduleAPI != null) && (moduleAPI.CurrentPatient != null))
                {
                    // Resets both placeholders so a selection found for the previous patient
                    // cannot carry over.
                    leftInstrumentSelectionAction = new Himsa.Noah.Modules.Action();
                    rightInstrumentSelectionAction = new Himsa.Noah.Modules.Action();

                    DataRow newRow;
                    foreach (Session aS in moduleAPI.CurrentPatient.Sessions)
                    {
                        foreach (Himsa.Noah.Modules.Action theAction in aS.Actions)
                        {
                            // Rows are made for audiograms from any module, this module's left and
                            // right fittings, and journal entries from any module. Selection
                            // actions fall through to the branches further down.
                            if ((theAction.DataType.Code == NoahCodes.dtcAudiogram) || ((theAction.ModuleId == FittingModuleID) && ((theAction.DataType.Code == NoahCodes.dtcHIFitting_L) || (theAction.DataType.Code == NoahCodes.dtcHIFitting_R)) || (theAction.DataType.Code == NoahCodes.dtcJournalEntry)))
                            {
                                newRow = Program.Doc.NoahSessionData.NewRow();
                                // The date comes from the session and the time from the action.
                                // For an action created after midnight in an older session, the
                                // two can disagree.
                                newRow["Date"] = aS.CreateDate.ToShortDateString();
                                newRow["Time"] = theAction.CreateDate.ToShortTimeString();
                                if (theAction.Module != null)
                                    newRow["Module"] = (String.IsNullOrEmpty(theAction.Module.Name)) ? String.Empty : theAction.Module.Name;
                                else
                                    newRow["Module"] = String.Empty;
                                // The description is chosen from the data type code, and checks
                                // for this module's own actions come after the audiogram and
                                // journal checks.
                                if (theAction.DataType.Code == NoahCodes.dtcAudiogram)
                                    newRow["Description"] = "Audiogram";
                                else if (theAction.DataType.Code == NoahCodes.dtcJournalEntry)
                                    newRow["Description"] = "Journal";
                                else if (theAction.ModuleId == FittingModuleID)
                                {
                                    if (theAction.DataType.Code == NoahCodes.dtcHISelection_L)
                                        newRow["Description"] = "Left Selection";
                                    else if (theAction.DataType.Code == NoahCodes.dtcHISelection_R)
                                        newRow["Description"] = "Right Selection";
                                    else if (theAction.DataType.Code == NoahCodes.dtcHIFitting_L)
                                        newRow["Description"] = "Left Fitting";
                                    else if (theAction.DataType.Code == NoahCodes.dtcHIFitting_R)
                                        newRow["Description"] = "Right Fitting";
                                }
                                else
                                    newRow["Description"] = "Other";
                                // Stores the identifiers that LoadSession, LoadAction and
                                // AddJournalActionToNoah need when the user picks a row.
                                newRow["User"] = theAction.UserInitials;
                                newRow["SessionID"] = aS.Id;
                                newRow["ActionID"] = theAction.Id;
                                newRow["ActionGroup"] = theAction.ActionGroup;
                                if (theAction.DataType.Code == NoahCodes.dtcJournalEntry)
                                {
                                    byte[] text = theAction.GetPublicData();
                                    if (text != null && text.Length > 0)
                                    {
                                        // Decoded with Encoding.Default, matching how
                                        // AddJournalActionToNoah encoded the text.
                                        newRow["JournalText"] = Encoding.Default.GetString(text);
                                        // Editing is allowed only when this module wrote a
                                        // non-empty journal entry today.
                                        if ((theAction.CreateDate.Date == DateTime.Today.Date) && (theAction.ModuleId == FittingModuleID))
                                            journalEditable = true;
                                    }
                                }
                                Program.Doc.NoahSessionData.Rows.Add(newRow);
                            }
                            else if (theAction.DataType.Code == NoahCodes.dtcHISelection_L) // Left Selection action
                            {
                                // A null DataType marks the placeholder, so the first left
                                // selection is always taken. After that, only a strictly later
                                // CreateDate replaces it. A copy of the action is stored.
                                if (leftInstrumentSelectionAction.DataType == null || theAction.CreateDate > leftInstrumentSelectionAction.CreateDate)
                                { //get the most recent selection action
                                    leftInstrumentSelectionAction = theAction.Copy();
                                }
                            }
                            else if (theAction.DataType.Code == NoahCodes.dtcHISelection_R) // Right Selection action
                            {
                                // Same rule for the right side: the latest create date wins, and
                                // ties keep the first one found.
                                if (rightInstrumentSelectionAction.DataType == null || theAction.CreateDate > rightInstrumentSelectionAction.CreateDate)
                                {   //get the most recent selection action
                                    rightInstrumentSelectionAction = theAction.Copy();
                                }
                            }
                        }
                    }
                    // Sorting is applied to the view, and ToTable materialises a sorted copy. IDs
                    // 5, 12 and 9, for example, become 12, 9, 5. The new table replaces the old
                    // reference, so code holding the old table does not see the sort.
                    DataView myDataView = Program.Doc.NoahSessionData.DefaultView;
                    myDataView.Sort = "ActionID desc";
                    Program.Doc.NoahSessionData = new DataTable();
                    Program.Doc.NoahSessionData = myDataView.ToTable();

                    //parse the selection actions for most recent serial number
                    selectedSerialNumbers[0] = ParseSelectionAction(leftInstrumentSelectionAction);
                    // Each parse returns null when no selection of this module exists for that
                    // side. This makes the next AddActionToNoah write a Selection action for any
                    // non-null serial number.
                    selectedSerialNumbers[1] = ParseSelectionAction(rightInstrumentSelectionAction);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to load data for the patient from NOAH.\n\nInner error:\n" + ex.Message,
                                 Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        /// <summary>
        /// Returns the SerialNumber text from a Selection action that this module wrote, or null
        /// for the placeholder, for an action of another module, for empty data, or when no
        /// SerialNumber child exists. A missing HearingInstrumentSelection root leads to an
        /// exception that the caller's catch reports.
        /// </summary>
        private string ParseSelectionAction(Himsa.Noah.Modules.Action action)
        {
            string retVal = null;
            if (action.DataType == null) { return retVal; } // if we didn't find any L/R Selection actions, return null
            if (action.ModuleId != FittingModuleID) { return retVal; } // if we didn't create the action, then there's no point in parsing it
            byte[] publicData = action.GetPublicData();
            if (publicData == null || publicData.Length == 0) { return retVal; }

            if (writeXmlToFile == true)
            {   // Write the message to disk for Support Diagnostics
                string xmlPath = Path.Combine(AppConst.PRIBELIO_DLL_FOLDER, "SelectionData.xml");
                // Overwritten on each call, so after a rebuild the file holds the right-side
                // selection, which is parsed second.
                File.WriteAllBytes(xmlPath, publicData);
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external resources referenced by the XML.
            xmlDoc.XmlResolver = null;
            MemoryStream theStream = new MemoryStream(publicData);
            xmlDoc.Load(theStream);
            // Lookup is by qualified name. The root written by AddSelectionAction uses a default
            // namespace with no prefix, so the name matches as written.
            XmlNode rootNode = xmlDoc["HearingInstrumentSelection"];
            XmlNodeList rootNodes = rootNode.ChildNodes;
            foreach (XmlNode o in rootNodes)
            {
                // Only direct children of the root are checked, and the first SerialNumber found
                // is returned.
                if (o.Name == "SerialNumber")
                {
                    return o.InnerText;
                }
            }
        return retVal;

        }

        /// <summary>
        /// Parses HIMSA audiometric XML into NoahAudData. It detects which of the two audiogram
        /// namespaces is used, registers an XPath prefix for it, and finds the
        /// HIMSAAudiometricStandard root. If the root is found, it refills both ears with tone
        /// thresholds, bone conduction, UCL, MCL, speech discrimination, speech MCL and UCL, and
        /// SRT values. If the root is missing, NoahAudData is left as it was.
        /// </summary>
        public void AudiogramHandleAll(byte[] buffer)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            MemoryStream theStream = new MemoryStream(buffer);
            xmlDoc.Load(theStream);
            
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            // The XML is parsed again with LINQ to XML to map each namespace declaration on the
            // root to its prefix. The default namespace gets the key "".
            Dictionary<string, XNamespace> nameSpaces = GetNameSpaceDictionary(xmlDoc.OuterXml);

            //string backup of Xmlns
            string ns = "";

            // When both namespaces are declared, the first one is chosen because it is checked
            // first.
            if (nameSpaces.ContainsValue(AudiogramNameSpace))
            { //Noah 5 is detected.  
                ns = AudiogramNameSpace;
            }
            else if (nameSpaces.ContainsValue(AudiogramNameSpace502))
            { // Noah 6 is detected.                    
                ns = AudiogramNameSpace502;
            }

            #region findprefix
            string prefix = "";
            // When neither namespace is declared, ns stays empty and no entry matches. The prefix
            // then stays empty and the root is looked up with no namespace.
            KeyValuePair<string, XNamespace> kvp = nameSpaces.FirstOrDefault(s => s.Value == ns);
            if (kvp.Value != null)
            {
                // XPath has no default namespace, so a default declaration is registered under
                // "aud". With xmlns set on the root, the queries become, for example,
                // "//aud:ToneThresholdAudiogram".
                if (String.IsNullOrWhiteSpace(kvp.Key))
                {
                    xmlnsManager.AddNamespace("aud", ns); //add xmlns 
                    prefix = "aud:";
                }
                else
                {
                    // A declared prefix such as "x" is reused as is, giving queries like
                    // "//x:UncomfortableLevel".
                    prefix = String.Format("{0}:", kvp.Key);
                    xmlnsManager.AddNamespace(kvp.Key, ns);
                }
            }
            #endregion

            #region return if empty
            XmlNode root = xmlDoc["HIMSAAudiometricStandard", ns];
            // Returning here leaves the previous NoahAudData untouched, even though
            // LoadAudiogramFromAction still marks an audiogram as available.
            if (root == null) { return; }
            #endregion

            #region iterate through nodelist
            // Both ears get fresh objects, so no value from an earlier audiogram survives into
            // this one.
            NoahAudData[0] = new PRIBELIODoc.MedRxData();
            NoahAudData[1] = new PRIBELIODoc.MedRxData();

            string rootstr = "AirConductor";

            int ear;
            for (ear = 0; ear < 2; ear++)
            {
                // Ear 0 gives "AirConductorLeft" and ear 1 "AirConductorRight". Bone conduction
                // uses the same key with Air replaced by Bone, for example "BoneConductorLeft".
                string rootstrear = ear == 0 ? rootstr + "Left" : rootstr + "Right";
                PRIBELIODoc.MedRxData noahdat = NoahAudData[ear];

                // The leading "//" searches the whole document, not only the descendants of root.
                XmlNodeList theList = root.SelectNodes(String.Format("//{0}ToneThresholdAudiogram", prefix), xmlnsManager);
                // The same tone-threshold node list is given both the air and the bone key, each
                // with its own pair of value and type arrays.
                parseXmlNodeList(theList, rootstrear, noahdat.naAirConductionData_11s125, noahdat.saAirConductionDataType_11s125);
                parseXmlNodeList(theList, rootstrear.Replace("Air", "Bone"), noahdat.nBoneCondData_11inc125, noahdat.sBoneCondDataType_11inc125);
                theList = root.SelectNodes(String.Format("//{0}UncomfortableLevel", prefix), xmlnsManager);
                parseXmlNodeList(theList, rootstrear, noahdat.naUCL_ToneData_11inc125, noahdat.saUCL_ToneDataType_11inc125);
                theList = root.SelectNodes(String.Format("//{0}MostComfortableLevel", prefix), xmlnsManager);
                parseXmlNodeList(theList, rootstrear, noahdat.naMCL_ToneData_11inc125, noahdat.saMCL_ToneDataType_11inc125);


                // Unaided and aided results for this ear come from the same speech discrimination
                // nodes, told apart by the condition value.
                theList = root.SelectNodes(String.Format("//{0}SpeechDiscriminationAudiogram", prefix), xmlnsManager);
                parseXmlNodeListSpeechData(theList, new String[] { rootstrear, "SpeechDiscriminationPoints", "UnAided" }, out noahdat.sDS_UnaidedLevel, out noahdat.sDS_UnaidedScorePercentCorrect, out noahdat.sDS_UnaidedNumberOfTotalWords);
                parseXmlNodeListSpeechData(theList, new String[] { rootstrear, "SpeechDiscriminationPoints", "Aided" }, out noahdat.sDS_AidedLevel, out noahdat.sDS_AidedScorePercentCorrect, out noahdat.sDS_AidedNumberOfTotalWords);
                //some audiometers (e.g. Zonar and UDI) don't differentiate (Un)Aided DS, but they will put it in BinauralDS regardles - only assumed to be unaided
                //see if we get aided BinauralDS first, and then see if we get unaided.
                parseXmlNodeListSpeechData(theList, new String[] { "AirConductorBinaural", "SpeechDiscriminationPoints", "UnAided" }, out noahdat.sBothDS_UnaidedLevel, out noahdat.sBothDS_UnaidedScorePercentCorrect, out noahdat.sBothDS_UnaidedNumberOfTotalWords);
                // The binaural results do not depend on the ear, so both slots of NoahAudData
                // receive identical values.
                parseXmlNodeListSpeechData(theList, new String[] { "AirConductorBinaural", "SpeechDiscriminationPoints", "Aided" }, out noahdat.sBothDS_AidedLevel, out noahdat.sBothDS_AidedScorePercentCorrect, out noahdat.sBothDS_AidedNumberOfTotalWords);

                theList = root.SelectNodes(String.Format("//{0}SpeechMostComfortableLevel", prefix), xmlnsManager);
                // s1 and s2 take the score and word count, which are not kept for speech MCL and
                // UCL.
                String s1, s2;
                // The null in the speech-type position skips that check, and "HL" must match the
                // stimulus weighting element exactly.
                parseXmlNodeListSpeechData(theList, new String[] { rootstrear, "SpeechMostComfortablePoint", "UnAided", null, "HL" }, out noahdat.sMCL, out s1, out s2);
                theList = root.SelectNodes(String.Format("//{0}SpeechUncomfortableLevel", prefix), xmlnsManager);
                parseXmlNodeListSpeechData(theList, new String[] { rootstrear, "SpeechUncomfortablePoint", "UnAided", null, "HL" }, out noahdat.sUCL, out s1, out s2);


                // we're assuming that the strings are right for SRT, but not sure if they're right for SMCL and SUCL - we'll see if the units are right when we
                // platform test them further.
                theList = root.SelectNodes(String.Format("//{0}SpeechReceptionThresholdAudiogram", prefix), xmlnsManager);
                // SRT is the only speech call that also requires a SpeechThresholdType, namely
                // "SRT".
                parseXmlNodeListSpeechData(theList, new String[] { rootstrear, "SpeechReceptionPoints", "UnAided", "SRT" }, out noahdat.sSRT_Level, out noahdat.sSRT_ScorePercentCorrect, out noahdat.sSRT_NumberOfTotalWords);
            }
            #endregion
        }

        /// <summary>
        /// Finds the first node whose measurement conditions match paramList and reads level, score
        /// and word count from its child named paramList[1]. All three outputs are empty strings
        /// when nothing matches. paramList[0] is the signal output key, and later entries are
        /// optional exact-match conditions.
        /// </summary>
        private void parseXmlNodeListSpeechData(XmlNodeList theNodes, String[] paramList, out String level, out String score, out String numWords)
        {
            //paramList = {pointname, dataname, condition, speechtype, weighting}
            String pn = paramList[0], dn = paramList[1];
            // pl[i] is the element name checked against paramList[2 + i]: index 2 is checked
            // against the instrument condition, 3 against the speech threshold type, and 4 against
            // the stimulus weighting.
            String[] pl = new String[] { "HearingInstrument_1_Condition", "SpeechThresholdType", "StimulusdBWeighting" };

            level = "";
            score = "";
            numWords = "";

            //string for insert phone (speech test) - replace AirConductor
            string pnip = pn.Replace("AirConductor", "InsertPhone");

            // An empty node list returns the three empty strings set above.
            if (theNodes.Count > 0)
            { //match data
                foreach (XmlNode xspeech in theNodes)
                {
                    XmlNodeList lists = xspeech.ChildNodes;
                    Boolean isvalid = false;

                    foreach (XmlNode xsignal in lists)
                    {
                        if (xsignal.Name == "AudMeasurementConditions")
                        {
                            string sig = xsignal["StimulusSignalOutput"] != null ? xsignal["StimulusSignalOutput"].InnerText : "";
                            // A substring match, so "AirConductorLeft" also matches its
                            // insert-phone form, "InsertPhoneLeft".
                            if ((sig.Contains(pn) || sig.Contains(pnip)))
                            {
                                isvalid = true;

                                // Runs paramList.Length - 2 times. Three entries mean one check,
                                // and five entries mean three. Null or empty entries are skipped.
                                for (int i = 0; i < paramList.Length - 2; i++)
                                {
                                    if (!String.IsNullOrEmpty(paramList[2 + i]))
                                    {
                                        string x = xsignal[pl[i]] != null ? xsignal[pl[i]].InnerText : "";
                                        // Exact, case-sensitive comparison. "Aided" does not match
                                        // "UnAided", so a single mismatch invalidates the whole
                                        // conditions element.
                                        isvalid &= x.Equals(paramList[2 + i]);
                                    }
                                }

                                // Stops at the first conditions element that passes every check. A
                                // failing one lets the loop try later ones in the same node.
                                if (isvalid)
                                    break;
                            }
                        }
                    }

                    // Values are read only from a node whose conditions matched, and only the
                    // first child named by paramList[1] is used.
                    if (isvalid)
                    {
                        foreach (XmlNode xsspd in lists)
                        {
                            if (xsspd.Name == dn)
                            {

                                level = xsspd["StimulusLevel"] == null ? "" : Convert.ToString(Math.Round(Convert.ToDouble(xsspd["StimulusLevel"].InnerText)));
                                score = xsspd["ScorePercent"] == null ? "" : Convert.ToString(Math.Round(Convert.ToDouble(xsspd["ScorePercent"].InnerText)));
                                numWords = xsspd["NumberOfWords"] == null ? "" : Convert.ToString(Math.Round(Convert.ToDouble(xsspd["NumberOfWords"].InnerText)));
                                // A masking point's additional stimulus level replaces the plain
                                // stimulus level when present.
                                if (xsspd["AdditionalMaskingPoint"] != null)
                                {
                                    if (xsspd["AdditionalMaskingPoint"]["AdditionalStimulusLevel"] != null)
                                    {
                                        level = Math.Round(Convert.ToDouble(xsspd["AdditionalMaskingPoint"]["AdditionalStimulusLevel"].InnerText)).ToString();
                                    }
                                }

                                // Returns after the first match, so later matching nodes in the
                                // list are ignored.
                                return;
                            }
                        }
                    }
                }

            }
            return;
        }


        /// <summary>
        /// Maps each namespace declaration on the root element to its prefix, with "" for the
        /// default declaration. For example, xmlns="A" plus xmlns:x="B" gives {"": A, "x": B}.
        /// Grouping by key keeps the first value if a key repeats.
        /// </summary>
        private Dictionary<string, XNamespace> GetNameSpaceDictionary(string xml)
        {
            var xdoc = XDocument.Parse(xml);
            var nsDictionary = xdoc.Root.Attributes().Where(a => a.IsNamespaceDeclaration)
                .GroupBy(a => a.Name.Namespace == XNamespace.None ? String.Empty : a.Name.LocalName, a => XNamespace.Get(a.Value))
                .ToDictionary(g => g.Key, g => g.First());
            return nsDictionary;
        }

        /// <summary>
        /// Asks the user only when there is unsaved data. Without unsaved changes it agrees to
        /// disconnect at once, and otherwise it returns the user's answer.
        /// </summary>
        public bool AcceptToDisconnect()
        {
            if (Program.m_exitValue == ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA)
                return true;

            DialogResult dr = MessageBox.Show("NOAH has directed " + Program.AppName + " to disconnect. There is unsaved data for the current patient.\n\n"
                                              + "Do you agree to disconnect - all changes will be lost?", Program.AppName + " - NOAH", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            return (dr == DialogResult.Yes);
        }
        /// <summary>
        /// Same rule as AcceptToDisconnect, applied to a patient switch requested by NOAH.
        /// </summary>
        public bool CanSwitchPatient()
        {
            if (Program.m_exitValue == ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA)
                return true;

            DialogResult dr = MessageBox.Show("NOAH is requesting to switch the patient. There is unsaved data for the current patient.\n\n"
                                              + "Do you agree to switch - all changes will be lost?", Program.AppName + " - NOAH", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            return (dr == DialogResult.Yes);
        }
        /// <summary>
        /// Runs on the worker thread. Connect registers this object as the callback handler. cR is
        /// assigned before myCR changes, so when ConnectToNoah sees the flag leave Pending, the
        /// result code is already written. An exception leaves cR at its earlier value and records
        /// only the exception kind in myCR.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                cR = moduleAPI.Connect(FittingModuleID, this, false, true);
                myCR = PRIBELIONoah.MyConnectRes.Complete;
            }
            catch (System.InvalidOperationException)
            {
                // This was added to address a possible dll injection into NOAH with a module category conflict
                myCR = PRIBELIONoah.MyConnectRes.InvOpException;
            }
            catch
            {
                myCR = PRIBELIONoah.MyConnectRes.OtherException;
            }
        }
    }//end of PRIBELIONoah class definition
}//end of PRIBELIO namespace
