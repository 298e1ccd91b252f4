/*
 * Drives a Hull-White interest-rate simulation from a single window. Stored yield-curve
 * configurations of the Nelson-Siegel or Svensson kind come from the ConfigurationManager
 * singleton; they are shown in shared text boxes plus whichever editor control is hosted in
 * brdrConfiguration, and edits are written back into the manager's current item. Input handlers
 * set a group of boolean validity flags, and SimulationAllowed combines them to enable or disable
 * the start button. A run copies the on-screen values into the current configuration and builds a
 * Simulation, then chains callbacks: BeginFTCount, then EndFTCount, which draws F(t), then
 * BeginSimulations with RefreshStatus after each step, and finally EndSimulationCount, which
 * restores the UI, draws Y(t,T-t) and opens the result files. The changingConfig and loading flags
 * stop the change handlers from writing values back while the window fills its own controls.
 */
namespace HullWhiteModel
{
    using HullWhiteModel.Configuration;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    using System.Windows.Forms.DataVisualization.Charting;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Minimum time in seconds that the splash stays up. The constructor sleeps for whatever
        /// part of it initialisation did not use; for example, 0.3 s of start-up work leads to a
        /// further 700 ms sleep.
        /// </summary>
        private const double splashInterval = 1.0;
        private readonly DateTime dev_version_deadline = new DateTime(2013, 7, 1);
        /// <summary>
        /// Computes the expected activation keys that UnlockFeatures compares with the key stored
        /// for the program.
        /// </summary>
        private Functions.Verification verification = new Functions.Verification(Functions.VerificationStrength.Basic);
        
        #region Privates
        #region Logical
        /// <summary>
        /// Set whenever configuration data is edited or a configuration is added. Window_Closing
        /// reads it to decide between asking before saving and saving silently. The constructor and
        /// the reload command reset it after loading.
        /// </summary>
        private bool configChanges;

        /// <summary>
        /// While true, the A, Sigma, T and frequency change handlers leave the current
        /// configuration untouched. ShowConfigValues sets it for the time it fills the controls,
        /// and the navigation buttons set it before moving.
        /// </summary>
        private bool changingConfig;

        /// <summary>
        /// True during the constructor and during a reload; cbPerYear_SelectionChanged ignores
        /// selection changes while it is set.
        /// </summary>
        private bool loading;

        /// <summary>
        /// Directory for the result CSV files, which are named as this folder, a backslash, the
        /// prefix and a fixed suffix. It is persisted in path.txt on closing.
        /// </summary>
        private string outputFolder;

        #endregion

        #region Other
        private SplashScreen splash;

        /// <summary>
        /// The two yield-curve editors are both created in LoadConfigurations. Only one at a time
        /// is hosted in brdrConfiguration, and currentConfigControl records which one that is.
        /// </summary>
        private NelsonSiegelControl nsc;

        private SvenssonControl svc;

        /// <summary>
        /// Singleton holding the configuration items and a cursor to the current item. Navigation,
        /// add, delete and save all go through it.
        /// </summary>
        private ConfigurationManager configurationManager;

        /// <summary>
        /// True while the form shows an empty configuration that is not yet in the manager.
        /// Navigation, saving and starting a run call AddConfiguration first while it is set.
        /// </summary>
        private bool newConfiguration;

        /// <summary>
        /// Identifies the hosted editor. The validity handlers ignore events from the hidden
        /// editor, and AddConfiguration chooses the configuration type from it.
        /// </summary>
        private UserControl currentConfigControl;

        /// <summary>
        /// Each of these four flags records whether one required input is valid, and
        /// SimulationAllowed requires all of them. yieldCurve comes from the editor's
        /// ValidityChanged event, sigma and a come from CheckValue parsing the text boxes, and
        /// generator comes from the seed or the chosen numbers file.
        /// </summary>
        private bool yieldCurve = false;

        private bool sigma = false;

        private bool a = false;

        private bool generator = false;

        /// <summary>
        /// Full path of the random-number file picked in btnBrowseNumbersFile_Click. A null or
        /// empty value keeps generator false when the file source is selected.
        /// </summary>
        private string filename;

        /// <summary>
        /// True from the start of a run until EndSimulation. While it is set, btnSimStart acts as
        /// the cancel button and SimulationAllowed leaves the button's state unchanged.
        /// </summary>
        private bool simStarted = false;

        private Simulation simulation;

        /// <summary>
        /// True when the output filename box is non-empty; this is required for starting.
        /// </summary>
        private bool outputFilenamePrefix = false;

        /// <summary>
        /// True only when the Y(t,T) output is checked and its range text is valid, as combined in
        /// CheckOutputValues.
        /// </summary>
        private bool outputValues = false;

        /// <summary>
        /// Result of the range-format test on tbYTInput, kept so that CheckOutputValues can combine
        /// it with the checkbox state.
        /// </summary>
        private bool outYTField = false;

        /// <summary>
        /// Output filename prefix. It keeps its last non-empty value when the box is cleared, but
        /// outputFilenamePrefix then blocks starting.
        /// </summary>
        private string prefix;

        /// <summary>
        /// Value of nudSimCount before the latest change. It starts at 1 and lets
        /// nudSimCount_ValueChanged tell whether a power of ten was reached from below or from
        /// above.
        /// </summary>
        private int simCountPreviousValue = 1;

        /// <summary>
        /// Validates and parses the range text for the Y(t,T) output. The parsed list feeds both
        /// the simulation and the cbTt choices.
        /// </summary>
        private RangeParser parser = new RangeParser();

        #endregion
        #endregion

        /// <summary>
        /// Lets UpdateStatusText be passed to Dispatcher.Invoke together with an argument array
        /// when the call comes from a simulation callback.
        /// </summary>
        private delegate void UpdateStatus(string text);

        /// <summary>
        /// The order of steps matters: the demo limits must be set before UnlockFeatures can raise
        /// them, and the output folder text must be filled after Localizate, which puts a
        /// placeholder there.
        /// </summary>
        public MainWindow()
        {
            splash = new SplashScreen("splashRTM2.png");
            // Passing true lets WPF close the splash screen by itself once the application has
            // loaded.
            splash.Show(true);

            DateTime dtstart = DateTime.Now;
            // Keeps cbPerYear_SelectionChanged from reacting to selections made while the window
            // builds itself.
            loading = true;

            // A failure in InitializeComponent is shown as a message, with the inner exception if
            // there is one, and the constructor then carries on with the remaining setup.
            try
            {

                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                if (ex.InnerException != null)
                    MessageBox.Show(ex.InnerException.ToString());
            }

            // Caps the simulation count and T at 5. UnlockFeatures on the next line lifts these
            // caps only when a matching activation key is stored.
            SetupDemoversion();
            //Místo pro kód pro odemknutí funkcí pro danou verzi ve stejné funkci
            UnlockFeatures();
            LoadConfigurations();
            Localizate();

            // The same handler is attached to Checked and Unchecked, so the browse button is
            // enabled and disabled in both directions.
            rbFromFile.Checked += new RoutedEventHandler(rbFromFile_Checked);
            rbFromFile.Unchecked += new RoutedEventHandler(rbFromFile_Checked);

            rbInternalGenerator.Checked += new RoutedEventHandler(rbInternalGenerator_Checked);
            rbInternalGenerator.Unchecked += new RoutedEventHandler(rbInternalGenerator_Checked);

            // path.txt holds the output folder saved by Window_Closing in the previous session.
            PathKeeper pathKeeper = new PathKeeper("path.txt");
            outputFolder = pathKeeper.LoadPath();

            // The fallback chain is the saved path, then the user's Documents folder, then the
            // common documents folder, then the C: drive root. Each later step runs only if the
            // previous one produced an empty string.
            if (outputFolder == null || outputFolder == string.Empty)
            {
                outputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            if (outputFolder == string.Empty)
            {
                outputFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            }

            if (outputFolder == string.Empty)
            {
                outputFolder = @"C:\";
            }

            // Long paths are shortened for display: a 60-character path shows its first 45
            // characters followed by " ...", while the tooltip keeps the full path.
            if (outputFolder.Length > 45)
            {
                tbOutputFolderPath.Text = outputFolder.Substring(0, 45) + " ...";
            }
            else
            {
                tbOutputFolderPath.Text = outputFolder;
            }

            tbOutputFolderPath.ToolTip = outputFolder;

            // Anything the handlers flagged while the controls were being filled is discarded, so
            // a session without edits is not treated as changed on closing.
            configChanges = false;
            loading = false;

            // This sleep runs on the UI thread before the window appears, padding start-up to
            // splashInterval.
            TimeSpan ts = DateTime.Now - dtstart;

            if (ts.TotalSeconds < splashInterval)
            {
                Thread.Sleep(Convert.ToInt32(1000.0 * (splashInterval - ts.TotalSeconds)));
            }
        }
        

        /// <summary>
        /// Metoda testujcí zda-li je program spuštn poprv.
        /// </summary>
        private void CheckFirstRun()
        {
            // An empty stored key means no activation has been recorded, and only then is the
            // welcome message shown. Window_Loaded calls this method.
            Functions.KeysStorage store = new Functions.KeysStorage(ProgramValues.ProgramName);
            if (store.Key == string.Empty)
            {
                MessageBox.Show(Localization.WelcomeAndDemo, Localization.Welcome, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Metoda, která omezí nastavitelné tresholdy v demo verzi. V první kopii programu jsou tedy omezeny parametry simulace.
        /// </summary>
        private void SetupDemoversion()
        {
            //Omezující parametr pro demo kopii
            nudSimCount.MaxValue = 5;
            // These caps stay in force unless UnlockVersion raises them. ShowHullWhiteConfigValues
            // clamps a loaded T to whatever cap is current.
            nudT.MaxValue = 5;
        }

        /// <summary>
        /// Metoda otestuje zda je dostupný aktivační kód k danému programu. Pokud je nalezen, je program odemína (jsou-li pro danou verzi dostupné).
        /// </summary>
        private void UnlockFeatures()
        {
            // The key read here is the one ActivationWindow is expected to store; this method runs
            // again after each activation.
            Functions.KeysStorage store = new Functions.KeysStorage(ProgramValues.ProgramName);

            #region Testovaní existence aktivačního kódu
            // With no stored key the method returns at once and the demo caps remain.
            if(store.Key == string.Empty)
            {
                return;
            } 
            #endregion
            
            // Tries each major version from 1 up to ProgramValues.MajorVersion. For each one it
            // derives the expected key from the registration code and the version number, and the
            // first match unlocks that version and stops the search. For example, a key matching
            // version 1 leads to UnlockVersion(1).
            for (int i = 1; i <= ProgramValues.MajorVersion; i++)
            {
                if (verification.GetActivationKey(verification.GetRegistrationCode(ProgramValues.ProgramName), i.ToString(), ProgramValues.ProgramName) == store.Key)
                {
                    UnlockVersion(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Metoda, která odemíkne od určitého parametru nízkého než zadaného čísla verze. Tuto metodu je třeba upravit pro další verze projektu.
        /// </summary>
        /// <param name="version">Aktivační kód hlavního čísla verze.</param>
        private void UnlockVersion(int version)
        {
            // Version 1 or lower raises the caps to 50000 simulations and a T of 75. Any other
            // value leaves the caps as they are.
            if (version <= 1)
            {
                /* Verze první kopie pro jakoukoliv aktivaci */
                nudSimCount.MaxValue = 50000;
                nudT.MaxValue = 75;
            }
            /* kódy pro další verze */
        }

        /// <summary>
        /// Lokalizace textů programu
        /// </summary>
        private void Localizate()
        {
            // Every text and tooltip comes from the Localization resources, so the UI language
            // follows that resource class.
            Title = Localization.Company + " " + Localization.Codename;

            miMenu.Header = Localization.Menu;
            miSaveConfiguration.Header = Localization.SaveConfigurations;
            miReloadConfiguration.Header = Localization.ReloadConfigurations;
            miExit.Header = Localization.Exit;

            miHelpNode.Header = Localization.Help;
            miHelp.Header = Localization.Help;
            miWeb.Header = Localization.Web;
            miActivation.Header = Localization.Activation;
            miAbout.Header = Localization.About;

            tbInputs.Text = Localization.Inputs;
            tbConfigurationName.ToolTip = Localization.ConfigurationNameTooltip;
            btnPreviousConfig.ToolTip = Localization.PreviousConfigurationTooltip;
            btnNextConfig.ToolTip = Localization.NextConfigurationTooltip;
            
            // The model name is appended to the localized heading rather than taken from the
            // resources.
            tbParameters.Text = Localization.ESGParameters + " - Hull-White";
            nudT.ToolTip = Localization.TMaxTooltip;
            cbPerYear.ToolTip = Localization.PerYearTooltip;
            tbPerYear.Text = Localization.PerYear + " t";
            cbiOnce.Content = Localization.Annually;
            cbiTwice.Content = Localization.Semiannually;
            cbiFourTimes.Content = Localization.Quarterly;
            cbiTwelveTimes.Content = Localization.Monthly;
            btnSaveConfiguration.Content = Localization.SaveConfigurations;
            btnDeleteConfiguration.Content = Localization.DeleteConfiguration;
            
            tbRandomNumbers.Text = Localization.RandomNumbers;
            rbInternalGenerator.Content = Localization.InternalGenerator;
            tbSeed.ToolTip = Localization.SeedTooltip;
            rbFromFile.Content = Localization.FromFile;
            btnBrowseNumbersFile.Content = Localization.Browse;
            tbCurrentFile.Text = Localization.NoFile;
            
            tbA.ToolTip = Localization.ATooltip;
            tbSigma.ToolTip = Localization.SigmaTooltip;
            cbAntitheticVariables.Content = Localization.AntitheticVariables;
            cbiNelsonSiegel.Content = Localization.NelsonSiegel;
            cbiSvensson.Content = Localization.Svensson;
            tbOutputsLabel.Text = Localization.Outputs;
            tbLocationLabel.Text = Localization.Location;
            tbFolderLabel.Text = Localization.Folder;
            btnBrowseOutputFolder.Content = Localization.Browse;
            // This placeholder is overwritten by the constructor once the output folder has been
            // resolved.
            tbOutputFolderPath.Text = Localization.Path;
            tbOutputFilenamesLabel.Text = Localization.OutputFileNames;
            tbOutputValuesLabel.Text = Localization.OutputValues;
            tbCBPTLabel.Text = Localization.OneSimulationOnly;
            tbCBYTOSOLabel.Text = Localization.OneSimulationOnly;
            cbOpenResults.Content = Localization.OpenResults;
            cbiHalfs.Content = Localization.Semiannually;
            cbiMOnths.Content = Localization.Monthly;
            cbiQuarters.Content = Localization.Quarterly;
            cbiYears.Content = Localization.Annually;
            tbRange.Text = Localization.Range;
            tbOutputPerYear.Text = Localization.TimeUnitFor + " T";
            

            cbYTFreq.ToolTip = Localization.OutputFrequencyTooltip;

            cbYT.Content = Localization.YtT;
            tbCBYTLabel.Text = Localization.YtTContinue;

            
            cbYTOneSimOnly.ToolTip = Localization.YtTTooltip;
            cbPT.ToolTip = Localization.PtTTooltip;
            cbYT.ToolTip = Localization.YtTtTooltip;
            tbYTInput.ToolTip = Localization.RangeTooltip;
            tbSimCount.Text = Localization.NumberOfSimulations;

            btnSimStart.Content = Localization.StartSimulation;
            tbGraph.Text = Localization.Graph + " Y(t, T-t)";
            tbWhereTt.Text = Localization.Where + " T-t";
        }

        #region EventHandlery
        private void Window_StateChanged(object sender, EventArgs e)
        {
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            GraphShowLogic();
        }

        #endregion

        private void GraphShowLogic()
        {
        }
        
        #region Konfigurace
        /// <summary>
        /// Načtení konfigurace pro aplikaci. Tato metoda zajišuje načtení hodnot do GUI v prvotční stavu. Na základě načtených konfigurací.
        /// 
        /// Při prvotním načítání, nebo v případě, že není k dispozici soubor Configuration.xml zajistí metoda prvotní inicializaci.
        /// </summary>
        private void LoadConfigurations()
        {
            // Fresh editor instances are made on every call, so a reload replaces both editors and
            // their ValidityChanged subscriptions.
            svc = new SvenssonControl();
            nsc = new NelsonSiegelControl();

            // The handlers forward validity into yieldCurve only for the editor that is currently
            // hosted.
            svc.ValidityChanged += new Action<bool>(svc_ValidityChanged);
            nsc.ValidityChanged += new Action<bool>(nsc_ValidityChanged);

            // The default is selected before the handler is attached, so this initial choice does
            // not trigger an extra reset. A reload detaches the handler attached by the last load.
            cbConfigType.SelectionChanged -= new SelectionChangedEventHandler(cbConfigType_SelectionChanged);
            cbiNelsonSiegel.IsSelected = true;
            cbConfigType.SelectionChanged += new SelectionChangedEventHandler(cbConfigType_SelectionChanged);

            // If the manager is missing, a message is shown and no form is set up at all.
            configurationManager = ConfigurationManager.GetInstance();
            if (configurationManager == null)
            {
                MessageBox.Show("Že by byla chyba tady?");
                return;
            }

            try
            {
                // With a current item the stored values are shown. Otherwise an empty
                // Nelson-Siegel form is shown with the type combo box visible, so that the user
                // can choose the type.
                if (configurationManager.CurrentItem != null)
                {
                    ShowConfigValues(configurationManager.CurrentItem);
                }
                else
                {
                    tbConfigType.Visibility = Visibility.Hidden;
                    cbConfigType.Visibility = Visibility.Visible;
                    EmptyConfiguration(ConfigurationType.NelsonSiegel);
                }
            }
            catch 
            {
                tbConfigType.Visibility = Visibility.Hidden;
                cbConfigType.Visibility = Visibility.Visible;
                EmptyConfiguration(ConfigurationType.NelsonSiegel);
            }
        }
        
        /// <summary>
        /// Eventhandler hlídající platnost zadaných parametrů pro konfiguraci yieldcurve. Tato metoda upravuje povolení spuštní simulace.
        /// </summary>
        /// <param name="obj">true ... všechny parametry jsou validní, false ... některý parametr není validní</param>
        private void nsc_ValidityChanged(bool obj)
        {
            // Both editors stay alive and can raise events, so only the hosted one may change
            // yieldCurve and re-evaluate the start button.
            if (currentConfigControl == nsc)
            {
                yieldCurve = obj;
                SimulationAllowed();
            }
        }

        /// <summary>
        /// Eventhandler hlídající platnost zadaných parametrů pro konfiguraci yieldcurve. Tato metoda upravuje povolení spuštní simulace.
        /// </summary>
        /// <param name="obj">true ... všechny parametry jsou validní, false ... některý parametr není validní</param>
        private void svc_ValidityChanged(bool obj)
        {
            // Same filtering as nsc_ValidityChanged, for the Svensson editor.
            if (currentConfigControl == svc)
            {
                yieldCurve = obj;
                SimulationAllowed();
            }
        }



        /// <summary>
        /// Metoda vyprázdní pole pro konfigurace. Tato metoda je volána v případě, že je nutné inicializovat aplikaci při prvním spuštní, nebo v případě, že v konfiguraci není žádný záznam (je třeba vložit novou konfiguraci.
        /// 
        /// Konfigurace je na základě parametru předána přííslušnému controlu. SvenssonControl, nebo NelsonSiegelControl
        /// </summary>
        /// <param name="type">Typ konfigurace, jíž se změnou přesun k jiné konfiguraci zprvu promaže. (Jde o přihlédnutí k nahrání naposled uživatelem používaného ovládacího prvku.)</param>
        private void EmptyConfiguration(ConfigurationType type)
        {
            // Any type other than these two leaves the form untouched.
            if (type == ConfigurationType.NelsonSiegel)
            {
                EmptyNelsonSiegelConfiguration();
            }
            if (type == ConfigurationType.Svensson)
            {
                EmptySvenssonConfiguration();
            }
        }

        /// <summary>
        /// Pomocná metoda vyprázdní pole konfigurace, aby bylo s nimi možné pracovat k vložení nové konfigurace. Jedná se o metodu NelsonSiegelControl.
        /// </summary>
        private void EmptyNelsonSiegelConfiguration()
        {
            // Marks the form as unsaved so that the next navigation, save or run adds it through
            // AddConfiguration.
            newConfiguration = true;

            tbConfigurationName.Text = Localization.NewConfiguration;
            // The name can be edited only for a new configuration; ShowConfigValues makes it
            // read-only again.
            tbConfigurationName.IsReadOnly = false;

            // Defaults are a T of 5 and annual frequency, which is combo index 0.
            nudT.Value = 5;
            cbPerYear.SelectedIndex = 0;
            currentConfigControl = nsc;
            brdrConfiguration.Child = nsc;
            // A new configuration object is attached before ClearInputs, so clearing works on the
            // new object and not on the one shown before.
            nsc.Configuration = new NelsonSiegelConfiguration();
            nsc.ClearInputs();
            // Emptying these boxes fires their TextChanged handlers. CheckValue then fails to
            // parse them, so sigma and a become false and starting is disabled until both are
            // filled.
            tbSigma.Text = "";
            tbA.Text = "";
        }

        /// <summary>
        /// Pomocná metoda vyprázdní pole konfigurace, aby bylo s nimi možné pracovat k vložení nové konfigurace. Jedná se o metodu SvenssonControl.
        /// </summary>
        private void EmptySvenssonConfiguration()
        {
            // Same steps as EmptyNelsonSiegelConfiguration, but hosting the Svensson editor and
            // attaching a new SvenssonConfiguration.
            newConfiguration = true;

            tbConfigurationName.Text = Localization.NewConfiguration;
            tbConfigurationName.IsReadOnly = false;

            nudT.Value = 5;
            cbPerYear.SelectedIndex = 0;
            currentConfigControl = svc;
            brdrConfiguration.Child = svc;
            svc.Configuration = new SvenssonConfiguration();
            svc.ClearInputs();
            tbSigma.Text = "";
            tbA.Text = "";
        }

        /// <summary>
        /// Metoda zobrazí konfiguraci konfigurace aktuálně zvoleného uživatelem. Metoda d podle typu konfigurace předá data příslušným ovládacím prvkem. (Svensson, NelsonSiegel)
        /// </summary>
        /// <param name="config">Konfigurane obsahující typ a konfigurační data.</param>
        private void ShowConfigValues(ConfigurationItem config)
        {
            // While the values are shown, the change handlers do not write them back.
            changingConfig = true;
            // A shown configuration already exists in the manager, so it is not added again, and
            // its name is locked.
            newConfiguration = false;
            tbConfigurationName.Text = config.Name;
            tbConfigurationName.IsReadOnly = true;
            // Dispatches on the stored type tag. An unknown tag leaves the previously hosted
            // editor in place.
            switch (config.Type)
            {
                case ConfigurationType.NelsonSiegel:
                    ShowNelsonSiegelConfigValues(config.Configuration as NelsonSiegelConfiguration);
                    break;
                case ConfigurationType.Svensson:
                    ShowSvenssonConfigValues(config.Configuration as SvenssonConfiguration);
                    break;
                default:
                    break;
            }

            // This clears the flag, after the loaded values have gone into the text boxes.
            changingConfig = false;
        }

        /// <summary>
        /// Pomocná metoda pro ShowConfigValues(ConfigurationItem config).
        /// </summary>
        /// <param name="config">Konfigurace pro svensonův model (SvenssonControl).</param>
        private void ShowSvenssonConfigValues(SvenssonConfiguration config)
        {
            // The editor is hosted before the null check. A null from the as-cast in
            // ShowConfigValues therefore throws to the caller after the editor has been swapped
            // but before it is filled.
            tbConfigType.Text = Localization.BasicYieldCurveParameters + " - " + Localization.Svensson;
            currentConfigControl = svc;
            brdrConfiguration.Child = svc;
            if (config == null)
            {
                throw new ArgumentNullException("Incorrect configuration parameter");
            }
            svc.Configuration = config;

            // The Svensson configuration is accepted where a NelsonSiegelConfiguration is
            // expected, so the shared A, Sigma, T and Frequency values are read through it.
            ShowHullWhiteConfigValues(config);
        }

        /// <summary>
        /// Pomocná metoda pro ShowConfigValues(ConfigurationItem config).
        /// </summary>
        /// <param name="config">Konfigurace pro nelson-siegelův model (NelsonSiegelControl).</param>
        private void ShowNelsonSiegelConfigValues(NelsonSiegelConfiguration config)
        {
            // Mirrors ShowSvenssonConfigValues for the Nelson-Siegel editor.
            tbConfigType.Text = Localization.BasicYieldCurveParameters + " - " + Localization.NelsonSiegel;
            currentConfigControl = nsc;
            brdrConfiguration.Child = nsc;
            
            if (config == null)
            {
                throw new ArgumentNullException("Incorrect configuration parameter");
            }
            nsc.Configuration = config;

            ShowHullWhiteConfigValues(config);
        }

        /// <summary>
        /// Metoda která se stará o zpracování konfigurační kolekce pro hull-white model.
        /// </summary>
        /// <param name="config">Konfigurace. Metoda zpracuje pouze prvky specifické pro HullWhite model.</param>
        private void ShowHullWhiteConfigValues(NelsonSiegelConfiguration config)
        {
            // ToString uses the current culture, as does the double.TryParse that later reads
            // these boxes back.
            tbA.Text = config.A.ToString();
            tbSigma.Text = config.Sigma.ToString();

            // T is clamped to the current cap. For example, a stored T of 40 under the demo cap of
            // 5 displays as 5.
            if (config.T > nudT.MaxValue)
                nudT.Value = nudT.MaxValue;
            else
                nudT.Value = config.T;
            
            // Maps periods per year to combo indexes: 1 to 0, 2 to 1, 4 to 2 and 12 to 3. Any
            // other frequency leaves the previous selection in place.
            switch (config.Frequency)
            {
                case 1:
                    cbPerYear.SelectedIndex = 0;
                    break;
                case 2:
                    cbPerYear.SelectedIndex = 1;
                    break;
                case 4:
                    cbPerYear.SelectedIndex = 2;
                    break;
                case 12:
                    cbPerYear.SelectedIndex = 3;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handler zpracovávající přechod na předchozí konfigurační soubor.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Argumenty pro routed event. Neřešení neočekávané.</param>
        private void btnPreviousConfig_Click(object sender, RoutedEventArgs e)
        {
            // A pending new form is added before moving. AddConfiguration adds nothing when the
            // data are invalid, and in that case the entered values are replaced by whatever is
            // shown next.
            if (newConfiguration)
            {
                configChanges = true;
                AddConfiguration();

                // The type combo box is only for new forms, so it gives way to the read-only type
                // label.
                tbConfigType.Visibility = Visibility.Visible;
                cbConfigType.Visibility = Visibility.Hidden;
            }

            // Set before moving. ShowConfigValues clears it at its end, but the empty-form branch
            // below leaves it set.
            changingConfig = true;

            ConfigurationItem item;
            // A false result means there is no earlier item, and an empty form of the type chosen
            // in cbConfigType is shown instead.
            if (configurationManager.MoveToPreviousItem(out item))
            {
                ShowConfigValues(item);
            }
            else 
            {
                tbConfigType.Visibility = Visibility.Hidden;
                cbConfigType.Visibility = Visibility.Visible;

                if (cbConfigType.SelectedItem == cbiNelsonSiegel)
                {
                    EmptyConfiguration(ConfigurationType.NelsonSiegel);
                }
                else if (cbConfigType.SelectedItem == cbiSvensson)
                {
                    EmptyConfiguration(ConfigurationType.Svensson);
                }
            }
        }


        /// <summary>
        /// Eventhandler zpracovávající změnu v zadání typu konfigurace k zadání (při tvorbě nové konfigurace).
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Argumenty pro routed event. Neřešení non-expected.</param>
        private void cbConfigType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the type restarts the form empty for that type, so values entered for the
            // other type are dropped.
            if (cbConfigType.SelectedItem == cbiNelsonSiegel)
            {
                EmptyConfiguration(ConfigurationType.NelsonSiegel);
            }
            else if (cbConfigType.SelectedItem == cbiSvensson)
            {
                EmptyConfiguration(ConfigurationType.Svensson);
            }
        }
        
        /// <summary>
        /// Metoda zajišující přidání konfigurace do dané konfigurační kolekce. Tato metoda mimo jiné testuje validitu dat jednotlivých ovládacích prvků.
        /// </summary>
        private void AddConfiguration()
        {
            // valid collects three checks: the editor's own validity and successful parsing of
            // both Sigma and A. Only when all three pass is the item added.
            bool valid = true;

            if (currentConfigControl == nsc)
            {
                if (!nsc.IsValidConfiguration)
                {
                    valid = false;
                }
                // This is the editor's own configuration object, so the parsed Sigma and A are
                // written into it even when another check fails.
                IConfiguration cfg = nsc.Configuration;

                double res;
                if (!double.TryParse(tbSigma.Text, out res))
                {
                    valid = false;
                }
                else
                {
                    cfg.Sigma = res;
                }
                if (!double.TryParse(tbA.Text, out res))
                {
                    valid = false;
                }
                else
                {
                    cfg.A = res;
                }

                if (valid)
                {
                    // T fits in a byte because the numeric control is capped at 75 or below.
                    cfg.T = Convert.ToByte(nudT.Value);
                    switch (cbPerYear.SelectedIndex)
                    {
                        case 0:
                            cfg.Frequency = 1;
                            break;
                        case 1:
                            cfg.Frequency = 2;
                            break;
                        case 2:
                            cfg.Frequency = 4;
                            break;
                        case 3:
                            cfg.Frequency = 12;
                            break;
                        default:
                            break;
                    }

                    // The item takes its name from the text box and its type from the hosted
                    // editor; the two branches differ only in these.
                    configurationManager.Add(new ConfigurationItem(tbConfigurationName.Text, ConfigurationType.NelsonSiegel, cfg));
                    configChanges = true;
                }
            }
            else if (currentConfigControl == svc)
            {
                // Same checks and assignments as the Nelson-Siegel branch, with the Svensson
                // editor and type tag.
                if (!svc.IsValidConfiguration)
                {
                    valid = false;
                }
                IConfiguration cfg = svc.Configuration;

                double res;
                if (!double.TryParse(tbSigma.Text, out res))
                {
                    valid = false;
                }
                else
                {
                    cfg.Sigma = res;
                }
                if (!double.TryParse(tbA.Text, out res))
                {
                    valid = false;
                }
                else
                {
                    cfg.A = res;
                }

                if (valid)
                {
                    cfg.T = Convert.ToByte(nudT.Value);
                    switch (cbPerYear.SelectedIndex)
                    {
                        case 0:
                            cfg.Frequency = 1;
                            break;
                        case 1:
                            cfg.Frequency = 2;
                            break;
                        case 2:
                            cfg.Frequency = 4;
                            break;
                        case 3:
                            cfg.Frequency = 12;
                            break;
                        default:
                            break;
                    }

                    configurationManager.Add(new ConfigurationItem(tbConfigurationName.Text, ConfigurationType.Svensson, cfg));
                    configChanges = true;
                }
            }
        }

        /// <summary>
        /// Handler metody zajíštující přechod na další konfiguraci.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Argumenty pro routed event. Neřešení neočekávané.</param>
        private void btnNextConfig_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as btnPreviousConfig_Click, moving forward instead of back.
            if (newConfiguration)
            {
                AddConfiguration();
                configChanges = true;

                tbConfigType.Visibility = Visibility.Visible;
                cbConfigType.Visibility = Visibility.Hidden;
            }

            changingConfig = true;

            ConfigurationItem item;
            // A false result means the cursor is past the last item, which is how the user reaches
            // a new empty form.
            if (configurationManager.MoveToNextItem(out item))
            {
                ShowConfigValues(item);
            }
            else
            {
                tbConfigType.Visibility = Visibility.Hidden;
                cbConfigType.Visibility = Visibility.Visible;

                if (cbConfigType.SelectedItem == cbiNelsonSiegel)
                {
                    EmptyConfiguration(ConfigurationType.NelsonSiegel);
                }
                else if (cbConfigType.SelectedItem == cbiSvensson)
                {
                    EmptyConfiguration(ConfigurationType.Svensson);
                }
            }
        }
        #endregion

        #region Eventhandlery
        /// <summary>
        /// Metoda pro povolování/zakazování spuštní simulace. Je pro dané TextBoxy.
        /// </summary>
        /// <param name="flagProperty">Flag určující zdali je možné simulaci spustit.</param>
        /// <param name="box">TextBox k ověření jeho obsahu.</param>
        /// <param name="value">Aktuální hodnota, která se předává ke zpracování ve simulaci.</param>
        /// <returns>True ... konfigurace je validní, false ... konfigurace není validní. Nelze spustit simulaci.</returns>
        private bool CheckValue(ref bool flagProperty, TextBox box, ref double value)
        {
            // The return value says whether a current item exists, not whether parsing succeeded.
            // flagProperty reflects only the parse: "0.05" sets it true, while "abc" sets it false
            // and disables starting. value is overwritten only when the parse succeeds and an item
            // exists.
            bool actualConfiguration = false;
            if (configurationManager.CurrentItem != null)
            {
                actualConfiguration = true;
            }
            double res;
            if (!double.TryParse(box.Text, out res))
            {
                flagProperty = false;
            }
            else
            {
                flagProperty = true;
                if (actualConfiguration)
                {
                    value = res;
                }
            }
            // The start button is re-evaluated on every edit, whatever the result.
            SimulationAllowed();
            return actualConfiguration;
        }


        /// <summary>
        /// Eventhandler sledující změnu hodnoty tbA,a nastavující novou hodnotu do konfigurace.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry Textchanged eventhandleru</param>
        private void tbA_TextChanged(object sender, TextChangedEventArgs e)
        {
            double res = 0;
            
            // The value reaches the stored configuration only when a current item exists and the
            // window is not filling controls itself.
            if (CheckValue(ref a, tbA, ref res) && !changingConfig)
            {    
                IConfiguration cfg = configurationManager.CurrentItem.Configuration as NelsonSiegelConfiguration;

                cfg.A = res;
                configChanges = true;
            }
        }

        /// <summary>
        /// Eventhandler sledující změnu hodnoty tbSigma, a nastavující novou hodnotu do konfigurace.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry Textchanged eventhandleru</param>
        private void tbSigma_TextChanged(object sender, TextChangedEventArgs e)
        {
            double res = 0;

            // Same rule as tbA_TextChanged, applied to Sigma.
            if (CheckValue(ref sigma, tbSigma, ref res) && !changingConfig)
            {
                IConfiguration cfg = configurationManager.CurrentItem.Configuration as NelsonSiegelConfiguration;

                cfg.Sigma = res;
                configChanges = true;
            }
        }

        /// <summary>
        /// Eventhandler sledující změnu hodnoty nudT, a nastavující novou hodnotu do konfigurace.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry ValueChanged eventhandleru</param>
        private void nudT_ValueChanged(object sender, EventArgs e)
        {
            // The null check covers any change raised before LoadConfigurations has assigned the
            // manager.
            if (configurationManager != null && configurationManager.CurrentItem != null)
            {
                if (!changingConfig)
                {
                    IConfiguration cfg = configurationManager.CurrentItem.Configuration as NelsonSiegelConfiguration;

                    cfg.T = Convert.ToByte(nudT.Value);
                    configChanges = true;
                }
            }
        }

        /// <summary>
        /// Eventhandler sledující změnu hodnoty cbPerYear, a nastavující novou hodnotu do konfigurace.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry SelectionChangedhandleru</param>
        private void cbPerYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made during the constructor or a reload are ignored, so the frequency
            // loaded from the configuration is not written back.
            if (!loading)
            {
                if (configurationManager == null)
                {
                    // The manager is fetched here if the handler runs before LoadConfigurations
                    // has assigned it.
                    configurationManager = ConfigurationManager.GetInstance();
                }

                if (configurationManager.CurrentItem != null)
                {
                    if (!changingConfig)
                    {
                        IConfiguration cfg = configurationManager.CurrentItem.Configuration as NelsonSiegelConfiguration;

                        // Uses the same index-to-frequency mapping as AddConfiguration and
                        // ShowHullWhiteConfigValues: 0 to 1, 1 to 2, 2 to 4, 3 to 12.
                        switch (cbPerYear.SelectedIndex)
                        {
                            case 0:
                                cfg.Frequency = 1;
                                break;
                            case 1:
                                cfg.Frequency = 2;
                                break;
                            case 2:
                                cfg.Frequency = 4;
                                break;
                            case 3:
                                cfg.Frequency = 12;
                                break;
                            default:
                                break;
                        }
                        configChanges = true;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Metoda, která zajížuje zpracování povolení/zakázání spuštní simulace.
        /// </summary>
        private void SimulationAllowed()
        {
            // The button is null when a handler runs during InitializeComponent before the button
            // has been created. While a run is active the button serves as the cancel button and
            // is left alone.
            if (btnSimStart != null && !simStarted)
            {
                bool valid = true;
                // All six conditions must hold. For example, valid curve, Sigma, A and seed with
                // an empty filename prefix still leave the button disabled.
                if (yieldCurve && sigma && a && generator && !simStarted)
                {
                    valid = true;
                }
                else
                {
                    valid = false;
                }

                // outputValues already combines the Y(t,T) checkbox with a valid range, so
                // unchecking Y(t,T) also blocks starting.
                if (!outputFilenamePrefix || !outputValues)
                {
                    valid = false;
                }

                btnSimStart.IsEnabled = valid;
            }
        }

        #region Uložení konfigurace
        /// <summary>
        /// Metoda pro zpracování eventhandleru tlačítka uložení konfigurace.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry routed eventhandleru</param>
        private void btnSaveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // A pending new form is added before saving. Save writes every item the manager holds,
            // and configChanges stays set, so closing still asks.
            if (newConfiguration)
            {
                configChanges = true;
                AddConfiguration();
            }
            newConfiguration = false;
            configurationManager.Save();
            MessageBox.Show(Localization.ConfigurationsWereSuccessfullySaved, Localization.ConfigurationsSaved, MessageBoxButton.OK);
        }
        #endregion

        #region Mazání konfigurace
        /// <summary>
        /// Metoda ověřující a řídící smazání konfigurace.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry routed eventhandleru</param>
        private void btnDeleteConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Deletion happens only after the user confirms.
            if (MessageBox.Show(Localization.DoYouReallyWantDeleteThisConfiguration, Localization.DeleteConfiguration, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // After a removal the manager's new current item is shown. When no items remain,
                // an empty Nelson-Siegel form with the type chooser is shown instead.
                if (configurationManager.RemoveCurrentItem())
                {
                    if (configurationManager.ItemsCount == 0)
                    {
                        tbConfigType.Visibility = Visibility.Hidden;
                        cbConfigType.Visibility = Visibility.Visible;

                        EmptyConfiguration(ConfigurationType.NelsonSiegel);
                    }
                    else
                    {
                        ShowConfigValues(configurationManager.CurrentItem);
                    }
                }
            }
        } 
        #endregion

        #region Obsluha simulačního nástroje
        #region Property

        /// <summary>
        /// Periods per year from the cbPerYear selection, with 1 when nothing matches. ShowGraph
        /// uses it to convert row indexes into years.
        /// </summary>
        private int Frequency
        {
            get 
            {
                int freq = 1;
                switch (cbPerYear.SelectedIndex)
                {
                    case 0:
                        freq = 1;
                        break;
                    case 1:
                        freq = 2;
                        break;
                    case 2:
                        freq = 4;
                        break;
                    case 3:
                        freq = 12;
                        break;
                    default:
                        break;
                }
                return freq;
            }
        } 
        #endregion


        /// <summary>
        /// Metoda pro obsluhu změny increment numeric up down u počtu simulací.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry pro routed event handler. Nepočítá se s jejich vyhodnocováním.</param>
        private void nudSimCount_ValueChanged(object sender, EventArgs e)
        {
            // The step size follows the magnitude: 1 below 10, 10 below 100, and so on. At an
            // exact power of ten the direction decides. From 9 up to 10 the step becomes 10, so
            // the next click gives 20; from 20 down to 10 it becomes 1, so the next click gives 9.
            // Values of 100000 or more, or 0 or less, keep the current step.
            int value = nudSimCount.Value;

            if (value > 0 && value < 10)
            {
                nudSimCount.Increment = 1;
            }
            else if (value == 10)
            {
                if (simCountPreviousValue < 10)
                {
                    nudSimCount.Increment = 10;
                }
                else
                {
                    nudSimCount.Increment = 1;
                }
            }
            else if (value > 10 && value < 100) 
            {
                nudSimCount.Increment = 10;
            }
            else if (value == 100)
            {
                if (simCountPreviousValue < 100)
                {
                    nudSimCount.Increment = 100;
                }
                else
                {
                    nudSimCount.Increment = 10;
                }
            }
            else if (value > 100 && value < 1000)
            {
                nudSimCount.Increment = 100;
            }
            else if (value == 1000)
            {
                if (simCountPreviousValue < 1000)
                {
                    nudSimCount.Increment = 1000;
                }
                else
                {
                    nudSimCount.Increment = 100;
                }
            }
            else if (value > 1000 && value < 10000)
            {
                nudSimCount.Increment = 1000;
            }
            else if (value == 10000)
            {
                if (simCountPreviousValue < 10000)
                {
                    nudSimCount.Increment = 10000;
                }
                else
                {
                    nudSimCount.Increment = 1000;
                }
            }
            else if (value > 10000 && value < 100000)
            {
                nudSimCount.Increment = 10000;
            }

            simCountPreviousValue = value;
        }

        /// <summary>
        /// Eventhandler pro zpracování výběru generátoru náhodných čísel. Jeví-li být vybrán zadání seedu není podporováno.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry Routed eventhandleru. Nepočítá se s jejich vyhodnocováním.</param>
        private void rbFromFile_Checked(object sender, RoutedEventArgs e)
        {
            // With the file option selected, generator follows whether a file has been chosen.
            // Unchecking only disables the browse button; rbInternalGenerator_Checked sets
            // generator when the other option is checked.
            if (rbFromFile.IsChecked == true)
            {
                btnBrowseNumbersFile.IsEnabled = true;
                if(filename == null || filename == "")
                {
                    generator = false;
                }
                else
                {
                    generator = true;
                }
                SimulationAllowed();
            }
            else
            {
                btnBrowseNumbersFile.IsEnabled = false;
            }
        }

        /// <summary>
        /// Metoda pro zpracování tlačítka výběru souboru s náhodnými čísly. Vyvolá dialogové okno, poté co správně ošetří všechny navazující eventu.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry routed event handleru. Nepočítá se s jejich zpracováním.</param>
        private void btnBrowseNumbersFile_Click(object sender, RoutedEventArgs e)
        {
            // numbers.txt remembers the folder of the last chosen numbers file, and the dialog
            // falls back to Documents when nothing is stored.
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();

            // Offers CSV files first, then all files.
            fileDialog.Filter = string.Format("CSV {0}|*.csv|{1}|*.*",Localization.Files.ToLower(), Localization.AllFiles);

            PathKeeper pathKeeper = new PathKeeper("numbers.txt");
            string dir = pathKeeper.LoadPath();

            if (dir == null || dir == string.Empty) 
            {
                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            } 
            else 
            {
                fileDialog.InitialDirectory = dir;
            }

            fileDialog.Title = Localization.SelectFile;

            if (fileDialog.ShowDialog() == true)
            {
                filename = fileDialog.FileName;
                // Splits on backslashes to separate the name from the folder. For "C:\data\n.csv"
                // the box shows "n.csv" and "C:\data\" is saved for the next dialog.
                string[] pathParts = filename.Split('\\');
                tbCurrentFile.Text = pathParts[pathParts.Length - 1];
                // Choosing a file satisfies the generator requirement directly; the button is
                // enabled only while the file option is checked.
                generator = true;
                SimulationAllowed();

                string path = string.Empty;
                for (int i = 0; i < pathParts.Length - 1; i++)
                {
                    path += pathParts[i] + "\\";
                }
                pathKeeper.SavePath(path);
            }
        }

        private void rbInternalGenerator_Checked(object sender, RoutedEventArgs e)
        {
            // The seed is checked immediately, so generator reflects the seed text that is already
            // there.
            if (rbInternalGenerator.IsChecked == true)
            {
                tbSeed.IsEnabled = true;
                CheckSeed();
            }
            else
            {
                tbSeed.IsEnabled = false;
            }
        }

        private void tbSeed_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Seed edits count only while the internal generator is selected.
            if (rbInternalGenerator.IsChecked == true)
            {
                CheckSeed();
            }
        }

        private void CheckSeed()
        {
            int res;
            // The seed must parse as an int, so "12a" disables starting. The same text is later
            // passed to Convert.ToInt32 when the run starts.
            if (!int.TryParse(tbSeed.Text, out res))
            {
                generator = false;
            }
            else
            {
                generator = true;
            }
            SimulationAllowed();
        }

        private void btnSimStart_Click(object sender, RoutedEventArgs e)
        {
            // The one button both starts and cancels, depending on simStarted.
            if (!simStarted)
            {
                // The three possible outputs are folder\prefix_YtT.csv,
                // prefix_YtTOneSimulation.csv and prefix_PtTOneSimulation.csv.
                string pathExt = outputFolder + "\\" + prefix;

                string simOutputFile = pathExt + "_YtT.csv";
                string simTestFile = pathExt + "_YtTOneSimulation.csv";
                string simPriceFile = pathExt + "_PtTOneSimulation.csv";

                bool file1Exists = false;
                bool file2Exists = false;
                bool file3Exists = false;

                if (System.IO.File.Exists(simOutputFile))
                {
                    file1Exists = true;
                }
                if (System.IO.File.Exists(simTestFile))
                {
                    file2Exists = true;
                }
                if (System.IO.File.Exists(simPriceFile))
                {
                    file3Exists = true;
                }

                // If any of the files exists the user is asked once, and answering No aborts
                // before anything in the UI changes.
                if (file1Exists || file2Exists || file3Exists)
                {
                    if (MessageBox.Show(Localization.OneOrMoreFilesAlreadyExists, Localization.Files, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                // A new chart is built for every run, which discards the curves of the previous
                // run.
                SetUpChart();

                // simStarted is set first, so the SimulationAllowed call below returns early and
                // the button, now labelled Cancel, stays enabled.
                simStarted = true;
                btnSimStart.Content = Localization.Cancel;

                // Inputs are locked for the whole run. EndSimulation unlocks exactly this set of
                // controls.
                gridLeftColumn.IsEnabled = false;
                btnBrowseOutputFolder.IsEnabled = false;
                tbOutputFilenames.IsEnabled = false;
                cbYTFreq.IsEnabled = false;
                tbYTInput.IsEnabled = false;
                cbYT.IsEnabled = false;
                cbPT.IsEnabled = false;
                cbYTOneSimOnly.IsEnabled = false;

                SimulationAllowed();

                UpdateStatusText(Localization.StartingSimulation);

                byte freq = 1;
                switch (cbPerYear.SelectedIndex)
                {
                    case 0:
                        freq = 1;
                        break;
                    case 1:
                        freq = 2;
                        break;
                    case 2:
                        freq = 4;
                        break;
                    case 3:
                        freq = 12;
                        break;
                    default:
                        break;
                }

                // A configuration still being entered is added first, so that it becomes the
                // current item that the run reads.
                if (newConfiguration)
                {
                    configChanges = true;
                    AddConfiguration();
                    newConfiguration = false;
                }

                // The current item's values are overwritten with what is on screen, so the run
                // uses the displayed A, Sigma, T and frequency even if they were never saved.
                ConfigurationItem configItem = configurationManager.CurrentItem;
                IConfiguration config = configItem.Configuration;
                
                // These conversions use the current culture, as the TryParse checks that enabled
                // the button do.
                config.A = Convert.ToDouble(tbA.Text);
                config.Sigma = Convert.ToDouble(tbSigma.Text);
                config.T = Convert.ToByte(nudT.Value);
                config.Frequency = freq;


                // The run count is the numeric control's value, so it is limited by the demo or
                // unlocked cap.
                simulation = new Simulation(config, nudSimCount.Value);
                simulation.SimulationFailed += new Action<string>(simulation_SimulationFailed);

                if (cbYT.IsChecked == true)
                {
                    int freqYt;

                    // Output frequency for Y(t,T): index 0 gives 1, 1 gives 2, 2 gives 4, and any
                    // other index gives 12.
                    switch (cbYTFreq.SelectedIndex)
                    {
                        case 0:
                            freqYt = 1;
                            break;
                        case 1:
                            freqYt = 2;
                            break;
                        case 2:
                            freqYt = 4;
                            break;
                        default:
                            freqYt = 12;
                            break;
                    }

                    // The parsed list is used both as the simulation's output range and as the
                    // choices in cbTt. Selecting the first entry lets ShowGraph draw that maturity
                    // once data exist.
                    List<int> range = parser.ParseRange(tbYTInput.Text);
                    simulation.SetYtTRange(range, freqYt);
                    cbTt.Items.Clear();
                    foreach (int item in range)
                    {
                        cbTt.Items.Add(item);
                    }
                    if (cbTt.Items.Count > 0)
                    {
                        cbTt.SelectedIndex = 0;
                    }
                }

                if (cbYTOneSimOnly.IsChecked == true)
                {
                    simulation.YtTOneSimulation = true;
                }

                if (cbPT.IsChecked == true)
                {
                    simulation.PtTOneSimulation = true;
                }

                // The seed is used with the internal generator; otherwise the chosen numbers file
                // is used.
                if (rbInternalGenerator.IsChecked == true)
                {
                    simulation.SetRandomNumbers(Convert.ToInt32(tbSeed.Text));
                }
                else
                {
                    simulation.SetNumbersFile(filename);
                }

                if (cbAntitheticVariables.IsChecked == true)
                {
                    simulation.Antithetic = true;
                }

                // EndFTCount routes its UI work through Dispatcher.Invoke, so this callback may
                // run off the UI thread.
                Action ftDone = new Action(EndFTCount);

                UpdateStatusText(Localization.CountingFT);
                simulation.BeginFTCount(ftDone);
            }
            else
            {
                // Cancelling stops the simulation and restores the controls through the
                // dispatcher.
                simulation.CancelSimulation();
                simStarted = false;
                
                Dispatcher.Invoke(new Action(EndSimulation));
            }
        }

        /// <summary>
        /// Metoda, která se spustí, zachytí-li, že se někde stala chyba v alikačních algoritmech.
        /// </summary>
        /// <param name="obj">Popis chyby.</param>
        private void simulation_SimulationFailed(string obj)
        {
            // The message box appears on whichever thread raised the failure. The UI is restored
            // first, so the failure text ends up as the final status.
            MessageBox.Show(obj, Localization.SimulationFailed);

            Dispatcher.Invoke(new Action(() =>
            {
                EndSimulation();
            }));

            Dispatcher.Invoke(new UpdateStatus(UpdateStatusText), new object[] { Localization.SimulationFailed });
        }

        /// <summary>
        /// Metoda pro ukončení procedury. Vyvolá metody pro ukončení jednotlivých simulací.
        /// 
        /// Tato metoda slouží jen ke zjednodušení vložení delegáta do dispatcheru.
        /// </summary>
        private void EndSimulation()
        {
            // Reverses every change made when the run started and puts back the start label.
            btnSimStart.Content = Localization.StartSimulation;
            gridLeftColumn.IsEnabled = true;
            btnBrowseOutputFolder.IsEnabled = true;
            tbOutputFilenames.IsEnabled = true;
            cbYTFreq.IsEnabled = true;
            tbYTInput.IsEnabled = true;
            cbYT.IsEnabled = true;
            cbPT.IsEnabled = true;
            cbYTOneSimOnly.IsEnabled = true;

            // simStarted is cleared before SimulationAllowed, so the button is judged again from
            // the validity flags.
            simStarted = false;
            SimulationAllowed();
        }

        /// <summary>
        /// Metoda, která je volána po ukončení provádění ftcountu, kdy se pokouštní o zobrazení grafu, a předání důležitých parametrě do samotných simulačních kroků Y(t,T-t)
        /// </summary>
        private void EndFTCount()
        {
            // freq is a double so that ShowFT produces fractional years; with monthly steps, point
            // 6 lands at 0.5.
            Action showGraph = new Action(
                delegate()
                {
                    double freq;
                    switch (cbPerYear.SelectedIndex)
                    {
                        case 0:
                            freq = 1;
                            break;
                        case 1:
                            freq = 2;
                            break;
                        case 2:
                            freq = 4;
                            break;
                        default:
                            freq = 12;
                            break;
                    }

                    ShowFT(simulation.EndFTCount(), freq);
                });
            // Dispatcher.Invoke waits for the drawing, so F(t) is on the chart before the Y(t,T-t)
            // runs begin.
            Dispatcher.Invoke(showGraph);
            // Runs on the thread that delivered the F(t) callback.
            BeginYTTSimulation();
        }


        /// <summary>
        /// Metoda, která se zajišuje vyvolání požadavků na spuštní jednotlivých simulačních kroků.
        /// </summary>
        private void BeginYTTSimulation()
        {
            Action simDone =  new Action(EndSimulationCount);
            Action simStep = new Action(RefreshStatus);

            // Shows the progress text before the first step completes.
            Dispatcher.Invoke(new Action(() => 
            {
                UpdateSimProgress();
            }));

            // EndSimulationCount is called once all runs are done and RefreshStatus after each
            // step; the path prefix is the one the result files are written under.
            simulation.BeginSimulations(simDone, simStep, this.outputFolder + "\\" + this.prefix);
        }

        /// <summary>
        /// Metoda volaná po dokončení jednoho simulačního kroku. Využívá k refreshi grafického uživatelského rozhraní. (Konkrétně texboxu s procenty.)
        /// </summary>
        private void RefreshStatus()
        {
            // Called after each simulation step, possibly from a worker thread, so the update is
            // marshalled to the UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                UpdateSimProgress();
            }));
        }

        /// <summary>
        /// Aktualizace texboxu s procentuální informací o průběhu simulace.
        /// </summary>
        private void UpdateSimProgress()
        {
            if (tbSimStatus != null)
            {
                // Shows the progress with two decimals, so 12.5 appears as "12.50%" with the
                // current culture's decimal separator.
                tbSimStatus.Text = string.Format("{0}: {1:N2}%", Localization.SimulationProgress, simulation.SimulationProgress);
            }
        }
 
        /// <summary>
        /// Metoda sloužící k ukončení simulace. Voláno z posledního threadu, předá tedy pokyn k ukončení do GUI a spustí metodu na vykreslení grafu Y(t,T-t). 
        /// 
        /// Je-li požadováno otevření zdroje, provede.
        /// </summary>
        private void EndSimulationCount()
        {
            // Each Invoke waits for its action, so the UI is unlocked, the status is set, the
            // graph is drawn and the files are opened in that order.
            Dispatcher.Invoke(new Action(EndSimulation));

            Dispatcher.Invoke(new UpdateStatus(UpdateStatusText), new object[] { Localization.SimulationDone });
            
            Action showGraph = new Action(
                delegate()
                {
                    ShowGraph();
                });
            Dispatcher.Invoke(showGraph);
            Dispatcher.Invoke(new Action(OpenFiles));
        }

        /// <summary>
        /// Metoda pro otevření příslušných výstupních csv souborů z programu.
        /// </summary>
        private void OpenFiles()
        {
            // Files are opened with their associated programs. The Y(t,T) file is opened whenever
            // this option is checked; the one-simulation files are opened only if their outputs
            // were requested.
            if (cbOpenResults.IsChecked == true)
            {
                string pathExt = outputFolder + "\\" + prefix;

                System.Diagnostics.Process.Start(pathExt + "_YtT.csv");

                if (cbPT.IsChecked == true)
                {
                    System.Diagnostics.Process.Start(pathExt + "_PtTOneSimulation.csv");
                }

                if (cbYTOneSimOnly.IsChecked == true)
                {
                    System.Diagnostics.Process.Start(pathExt + "_YtTOneSimulation.csv");
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Aktualizace popisku parametru v GUI - informace o průběhu simulačního výpočtu.
        /// </summary>
        /// <param name="text">Text pro GUI.</param>
        private void UpdateStatusText(string text)
        {
            // Touches a control directly, so it must run on the UI thread. Worker-side callers
            // reach it through Dispatcher.Invoke and the UpdateStatus delegate.
            tbSimStatus.Text = text;
        }
        #region Metody pro uložení nastavení formátů a dat

        /// <summary>
        /// Handler metody pro uložení nastavení konfigurace.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry routed eventhandleru. Nejsou důležité.</param>
        private void miSaveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as btnSaveConfiguration_Click, reached from the menu.
            if (newConfiguration)
            {
                configChanges = true;
                AddConfiguration();
            }
            newConfiguration = false;
            configurationManager.Save();
            MessageBox.Show(Localization.ConfigurationsWereSuccessfullySaved, Localization.ConfigurationsSaved, MessageBoxButton.OK);
        }

        #endregion

        #region Menu
        private void miReloadConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // loading suppresses the frequency handler while LoadConfigurations rebuilds the
            // editors and shows the current item.
            loading = true;
            Configuration.ConfigurationManager.ReloadConfiguration();
            LoadConfigurations();
            // A freshly reloaded state counts as unchanged.
            configChanges = false;
            loading = false;
        }

        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void miAbout_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }
        
        private void miActivation_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers only the construction of the activation window; it is reset
            // before the modal dialog opens.
            Cursor = System.Windows.Input.Cursors.Wait;
            ActivationWindow actWin = new ActivationWindow();
            // After a successful activation UnlockFeatures runs again, so new caps take effect
            // without a restart.
            actWin.ActivationPerformed += new Action(actWin_ActivationPerformed);
            Cursor = System.Windows.Input.Cursors.Arrow;
            actWin.ShowDialog();
        }

        /// <summary>
        /// Metoda pro vyvolání odemknutí funkcionalit verzí při aktivaci daným aktivačním kódem.
        /// </summary>
        private void actWin_ActivationPerformed()
        {
            UnlockFeatures();
        }

        private void miHelp_Click_1(object sender, RoutedEventArgs e)
        {
            // The help file is looked up relative to the working directory, and a message is shown
            // if it is absent.
            if (System.IO.File.Exists("Help.chm"))
            {
                System.Diagnostics.Process.Start(@"Help.chm");
            }
            else
            {
                MessageBox.Show(Localization.HelpIsMissing, Localization.Help, MessageBoxButton.OK);
            }
        }

        private void miWeb_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(ProgramValues.WebURL);
        }
        #endregion

        /// <summary>
        /// Handler tlačítka pro procházení adresáře.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry routed eventhandleru. Nejsou důležité.</param>
        private void btnBrowseOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.Description = Localization.SelectFolderDescription;
            // The dialog always starts in Documents, not in the current output folder.
            dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Uses the same 45-character display truncation as the constructor, with the full
                // path in the tooltip.
                outputFolder = dialog.SelectedPath;
                if (outputFolder.Length > 45)
                {
                    tbOutputFolderPath.Text = outputFolder.Substring(0, 45) + " ...";
                }
                else
                {
                    tbOutputFolderPath.Text = outputFolder;
                }
                tbOutputFolderPath.ToolTip = outputFolder;
            }
        }

        /// <summary>
        /// Eventhandler pro zpracování uživatelského vstupu do pole Range, tedy do polí pro zadání výstupního roku yield curve.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry TextChanged eventhandleru.</param>
        private void tbYTInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the format of the range text is tested here; parsing happens when the run
            // starts.
            outYTField = parser.TestTextFormat(tbYTInput.Text);
            CheckOutputValues();
        }

        /// <summary>
        /// Metoda sloužící k povolení spuštění simulace - kontroluje platnost zadaného rozsahu a zaškrtnutí výstupu Y(t,T).
        /// </summary>
        private void CheckOutputValues()
        {
            // Both the Y(t,T) checkbox and a valid range are required. Either one missing keeps
            // the start button disabled.
            if ((outYTField == true) && (cbYT.IsChecked == true))
            {
                outputValues = true;
            }
            else
            {
                outputValues = false;
            }

            SimulationAllowed();
        }

        /// <summary>
        /// Eventhandler metody pro zpracování povolení/zakázání spuštění procesu dle výstupu.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry pro routed eventhandler.</param>
        private void CheckBoxCheckChanged(object sender, RoutedEventArgs e)
        {
            // Shared by the output checkboxes, so every toggle re-evaluates outputValues.
            CheckOutputValues();
        }

        /// <summary>
        /// Eventhandler sloužící k povolení spuštění simulace bez náhledu, kontroluje-li se zatím jen pole pro předponu souborů s výstupy.
        /// </summary>
        /// <param name="sender">Odesílatel události.</param>
        /// <param name="e">Parametry routed eventhandler.</param>
        private void tbOutputFilenames_TextChanged(object sender, TextChangedEventArgs e)
        {
            // prefix is updated only for non-empty text. An empty box keeps the old prefix but
            // clears the flag, which blocks starting.
            if (tbOutputFilenames.Text.Length != 0 && tbOutputFilenames.Text != String.Empty)
            {
                prefix = tbOutputFilenames.Text;
                outputFilenamePrefix = true;
            }
            else
            {
                outputFilenamePrefix = false;
            }

            SimulationAllowed();
        }

        #region Nastavení grafu
        private void SetUpChart()
        {
            // A new chart is hosted in wfHost on each run, replacing the previous chart and its
            // series.
            chart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            wfHost.Child = chart;

            chart.ChartAreas.Clear();
            chart.Series.Clear();
            chart.AntiAliasing = AntiAliasingStyles.All;
            chart.BackColor = System.Drawing.Color.Transparent;
            chart.BorderlineColor = System.Drawing.Color.Black;
            chart.BorderlineDashStyle = ChartDashStyle.Solid;
            chart.BorderlineWidth = 3;
            chart.TextAntiAliasingQuality = TextAntiAliasingQuality.High;
            // With Palette set to None the custom colours apply in series order: the first series,
            // F(t), is blue and the Y(t,T-t) curves that follow are red.
            chart.PaletteCustomColors = new[] {System.Drawing.Color.Blue,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red,
                                                    System.Drawing.Color.Red};

            chart.Palette = ChartColorPalette.None;


            ChartArea gr = new ChartArea("Default");
            gr.AlignmentOrientation = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.All;

            gr.BackColor = System.Drawing.Color.Transparent;
            gr.BackGradientStyle = GradientStyle.TopBottom;

            // The fixed interval chosen below sets the spacing of the X-axis labels.
            gr.AxisX.IntervalAutoMode = IntervalAutoMode.FixedCount;

            gr.AxisX.Title = "Time step for t [" + Localization.Years.ToLower() + "]";
            gr.AxisY.Title = "Interest rate [%]";

            gr.AxisX.IsMarginVisible = false;

            Legend gleg = new System.Windows.Forms.DataVisualization.Charting.Legend();
            gleg.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            gleg.Alignment = System.Drawing.StringAlignment.Center;
            gleg.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            gleg.IsTextAutoFit = true;

            chart.Legends.Add(gleg);

            // The label step grows with T: T 10 gives 1, T 15 gives 2, T 25 gives 3, T 35 gives 4,
            // and 40 or more gives 5.
            int step = 1;

            if (nudT.Value < 11)
            {
                step = 1;
            }
            else if (nudT.Value < 20)
            {
                step = 2;
            }
            else if (nudT.Value < 30)
            {
                step = 3;
            }
            else if (nudT.Value < 40)
            {
                step = 4;
            }
            else
            {
                step = 5;
            }

            gr.AxisX.Interval = step;
            gr.AxisX.IsStartedFromZero = true;

            chart.ChartAreas.Add(gr);
        }
        #endregion

        /// <summary>
        /// Metoda pro zobrazení křivky F(t).
        /// </summary>
        /// <param name="ft">FT výpočtu.</param>
        /// <param name="frequency">Frekvence simulačních rocních kroků.</param>
        private void ShowFT(double[] ft, double frequency)
        {
            UpdateStatusText(Localization.DrawingFTGraph);

            // The series name "Ft" is what ShowGraph relies on to keep this curve when it redraws.
            Series ftSeries = new Series("Ft");
            ftSeries.ChartType = SeriesChartType.Spline;
            ftSeries.BorderWidth = 5;

            ftSeries.LegendText = Localization.BlueCurveText;
            for (int i = 0; i < ft.Length; i++)
            {
                // X is the step index converted to years, and Y is the rate in percent. With
                // quarterly steps, point 2 with value 0.035 plots at (0.5, 3.5).
                ftSeries.Points.AddXY(i / frequency, ft[i] * 100);
            }

            chart.Series.Add(ftSeries);
        }

        /// <summary>
        /// Metoda sloužící k zobrazení grafu Y(t,T-t).
        /// </summary>
        private void ShowGraph()
        {
            // Removes every series except F(t). Iterating backwards keeps each removal from
            // shifting indexes that have not yet been visited.
            for (int i = chart.Series.Count - 1; i > -1; i--)
            {
                if(chart.Series[i].Name != "Ft")
                {
                    chart.Series.RemoveAt(i);
                }
            }
                   
            // Nothing is drawn before a run exists or while no maturity is selected in cbTt.
            if (simulation == null || cbTt.SelectedIndex == -1)
            {
                return;
            }

            int seriescount = 0;

            // Each matrix in GraphData holds time steps as rows and maturities as columns; the
            // column comes from the cbTt selection.
            foreach (double[,] ytt in simulation.GraphData)
            {
                // Series are named "1", "2" and so on, and only the first carries the legend text
                // shared by all the red curves.
                Series ys = new Series(++seriescount + "");
                ys.ChartType = SeriesChartType.Line;
                ys.BorderWidth = 2;
                if (seriescount == 1)
                {
                    ys.LegendText = Localization.RedCurveText;
                    ys.IsVisibleInLegend = true;
                }
                else
                {
                    ys.IsVisibleInLegend = false;
                }

                for (int i = 0; i < ytt.GetLength(0); i++)
                {
                    // The X position uses the current cbPerYear selection through the Frequency
                    // property.
                    double ynum = Convert.ToDouble(i) / Frequency;

                    // A zero value ends the curve. If row 3 holds zero, only rows 0 to 2 are
                    // plotted.
                    if (ytt[i, cbTt.SelectedIndex] == 0)
                    {
                        break;
                    }

                    ys.Points.AddXY(ynum, ytt[i, cbTt.SelectedIndex] * 100);
                }
                chart.Series.Add(ys);
                // Pauses 50 ms on the UI thread after each series is added.
                Thread.Sleep(50);
            }

            chart.Show();
        }

        /// <summary>
        /// Eventhandler pro zpracování změny kombio boxu určující jaký graf yieldcurve uživatel vidí.
        /// </summary>
        /// <param name="sender">Odesílatel události.</param>
        /// <param name="e">Parametry routed event handleru. Neřešeno.</param>
        private void cbTt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Redraws the Y(t,T-t) curves for the newly chosen maturity column.
            ShowGraph();
        }

        /// <summary>
        /// Eventhandler pro zpracování otevření programu.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Parametry Loaded eventhandleru. Nejsou důležité.</param> 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The welcome message waits until the window has loaded, after the splash screen.
            CheckFirstRun();
        }

        /// <summary>
        /// Eventhandler metoda sloužící k uložení změn před ukončením programu. Metoda také způsobí uložení cesty k výstupnímu souboru.
        /// </summary>
        /// <param name="sender">Odesílatel události</param>
        /// <param name="e">Argumenty pro CancelEventhandler. Nejli validní (tichý) pokus o přerušení zavření programu nelze navázat.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The output folder is saved first, so it persists even when no configuration manager
            // exists.
            if (outputFolder != string.Empty)
            {
                PathKeeper pathKeeper = new PathKeeper("path.txt");
                pathKeeper.SavePath(outputFolder);
            }

            // Without a manager there is nothing to save.
            if (configurationManager == null)
            {
                return;
            }

            // After edits the user may decline saving; without edits the configurations are saved
            // without asking.
            if (configChanges)
            {
                if (MessageBox.Show("Configurations have been updated. Do you want save them?", "Save changes", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    configurationManager.Save();
                }
            }
            else
            {
                configurationManager.Save();
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
        }
    }
}
