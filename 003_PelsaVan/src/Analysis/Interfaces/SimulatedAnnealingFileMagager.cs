/*
 * Keeps the settings of a simulated annealing run, asks for them on the console, and saves each
 * result into an output folder named after the data file and the model. ReadMethodParameters fills
 * the settings, and Invoke then drives the loop: it saves the estimator's current result, then
 * asks the caller for new initial values and has the estimator recompute. Save writes the settings
 * and the result to both the full writer and the abstract writer, then saves them under a name
 * built from the minimum cost. GetBastResult later finds the saved abstract file with the lowest
 * cost in its name. Callers hook into saving and looping through the events declared here.
 */
namespace PelsaVan.Analysis.Interfaces
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using PelsaVan.Analysis.Estimation;
    using PelsaVan.ComponentModel;
    using static PelsaVan.ComponentModel.PelsaVanCore;
    using PelsaVan.Text;
    using PelsaVan.IO;
    using System.Threading;

    /// <summary>
    /// Holds run settings and a shared output writer, and owns the save loop that names result
    /// files by cost.
    /// </summary>
    public class SimulatedAnnealingFileMagager : NonElement
    {
        #region Fields
        readonly string _model_name;
        readonly string _data_name = "";
        readonly DataFileWriter _output;
        FileInfo _initila_file;
        NumberFormat _format_real = NumberFormats.Real();
        NumberFormat _format_exp = NumberFormats.Exponent();
        /// <summary>
        /// Only the maximum starts at -1, which turns the countdown off; the counter itself starts
        /// at 0 until LoadCountDownMax is set.
        /// </summary>
        int _load_count_down,_load_count_down_max = -1;
        int _sa_loop_count = int.MaxValue;
        int _result_loop_count = 4;
        int _simplex_loop_count = 30;
        double _t_limit = 0.5;
        double _t_change = 1;
        double _t_update = 0.995;
        double _t_probability = 0.3;
        double _t_update_count = 1;
        double _epshilon_update = 0.1;
        double _epshilon = 0.01;
        /// <summary>
        /// Bit sets of result parts passed to WriteResult, one for the full output and one for the
        /// abstract output.
        /// </summary>
        CostMinimizationResults _result_contents = (CostMinimizationResults)65335;
        CostMinimizationResults _result_contents_abst = (CostMinimizationResults)9475;
        bool _result_update_mode, _additional_update = true;
        bool _update_delay_special, _update_delay_every, _check_hessian;
        #endregion
        #region	.ctor
        /// <summary>
        /// The model name is required; with no data file the data name stays empty, so the folder
        /// becomes "./output//&lt;model&gt;".
        /// </summary>
        public SimulatedAnnealingFileMagager(string modelName,
            FileInfo dataFile = null, DataFileWriter output = null)
        {
            Checker.ArgumentNotNull(modelName);

            this._model_name = modelName;

            // Strips the extension text from the file name, so "sample.csv" gives "sample".
            if (dataFile != null) { this._data_name = dataFile.Name.Replace(dataFile.Extension, ""); }
            // Without a supplied writer, a default is built: the first option set uses separated
            // values with formatted numbers, and the second also writes to the console and
            // includes exception type, message, stack trace and inner exceptions.
            this._output = output ?? new DataFileWriter(
                    TextWriterOptions.Xsv | TextWriterOptions.FormatedNumber
                        | TextWriterOptions.FormatedNumberExp | TextWriterOptions.ExpandTable,
                    TextWriterOptions.Console | TextWriterOptions.JoinedOther
                        | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.FormatedNumber
                        | TextWriterOptions.FormatedNumberExp | TextWriterOptions.FormatedNumberMinValueIsNull
                        | TextWriterOptions.ExpandTable | TextWriterOptions.ExceptionType
                        | TextWriterOptions.ExceptionMessage | TextWriterOptions.ExceptionStackTrace | TextWriterOptions.ExceptionInner);
            // Results go under a desktop-relative folder, one subfolder per data name and then per
            // model.
            this._output.Directory = Files.DeskTop.GetRelativeDirectory("./output/" + this._data_name + "/" + this._model_name);
        }

        #endregion

        #region Property

        public DataFileWriter IO { get { return this._output; } }
        public FileInfo InitilalFile { get { return this._initila_file; } set { this._initila_file = value; } }

        /// <summary>
        /// Assigning null keeps the current format instead of clearing it.
        /// </summary>
        public NumberFormat FormatReal { get { return this._format_real; } set { this._format_real = value ?? this._format_real; } }
        public NumberFormat FormatExp { get { return this._format_exp; } set { this._format_exp = value ?? this._format_exp; } }

        public CostMinimizationResults ResultContents { get { return this._result_contents; } set { this._result_contents = value; } }
        public CostMinimizationResults ResultContentsForAbstract { get { return this._result_contents_abst; } set { this._result_contents_abst = value; } }

        /// <summary>
        /// Counts down one step per call and wraps back to the maximum once the counter drops below
        /// zero.
        /// </summary>
        public int LoadCountDown()
        {
            // A negative maximum means the countdown is off, and every call returns 1.
            if (this._load_count_down_max < 0) { return 1; }


            // The value returned is the one after the decrement, before any wrap. With a maximum
            // of 2, calls return 1, 0, -1, 1, 0, -1 and so on. With a maximum of 0, every call
            // returns -1.
            var count = --this._load_count_down;

            if (this._load_count_down < 0)
            { this._load_count_down = this._load_count_down_max; }

            return count;
        }
        
        /// <summary>
        /// Any negative value is stored as -1. Each assignment also restarts the counter at the new
        /// maximum.
        /// </summary>
        public int LoadCountDownMax { get { return this._load_count_down_max; } set { this._load_count_down_max = (value < 0 ? -1 : value); this._load_count_down = this._load_count_down_max; } }
        
        public int SALoopCount { get { return this._sa_loop_count; } set { this._sa_loop_count = value; } }
        public int EstimatorLoopCount { get { return this._simplex_loop_count; } set { this._simplex_loop_count = value; } }
        public int ResultLoopCount { get { return this._result_loop_count; } set { this._result_loop_count = value; } }

        public double TempretureCostLimit { get { return this._t_limit; } set { this._t_limit = value; } }
        public double TempretureParameterChange { get { return this._t_change; } set { this._t_change = value; } }
        public double TempretureUpdate { get { return this._t_update; } set { this._t_update = value; } }
        public double ChangingProbability { get { return this._t_probability; } set { this._t_probability = value; } }
        public double UpdateParametersCount { get { return this._t_update_count; } set { this._t_update_count = value; } }

        public double EpsilonForResult { get { return this._epshilon; } set { this._epshilon = value; } }
        public double EpsilonForResultUpdate { get { return this._epshilon_update; } set { this._epshilon_update = value; } }

        public bool AdditionalUpdate { get { return this._additional_update; } set { this._additional_update = value; } }
        public bool UpdateDelaySpecial { get { return this._update_delay_special; } set { this._update_delay_special = value; } }
        public bool UpdateDelayEvery { get { return this._update_delay_every; } set { this._update_delay_every = value; } }

        public bool CheckHessian { get { return this._check_hessian; } set { this._check_hessian = value; } }

        public bool ResultUpdateMode { get { return this._result_update_mode; } set { this._result_update_mode = value; } }
        #endregion

        #region Method

        /// <summary>
        /// Returns the abstract result file whose name holds the lowest cost after "c", or null
        /// when the folder or any matching file is missing.
        /// </summary>
        public FileInfo GetBastResult()
        {
            if (!this.IO.Directory.Exists) { return null; }

            // The pattern reads the digits, optionally followed by a dot and more digits, after
            // "c". So "c1.25-fast" gives 1.25 and "c12-fast" gives 12.
            var values = this.IO.Directory.GetFiles("*" + this.IO.FooterForAbstract)
                .ZipKey(file => file.Name.MatchOf(@"c([0-9]+(\.[0-9]*|))"))
                .Where(pair => pair.Key.Success)
                .OrderBy(pair => OperationInfoConverter.To(pair.Key.Groups[1].Value, double.PositiveInfinity))
                .ToArray();

            // The pairs are sorted in ascending order of cost, so the first one is the best
            // result.
            if (values.Length == 0) { return null; }

            return values[0].Value;
        }
        /// <summary>
        /// Writes and saves one result, and may save it several more times while the
        /// UpdateResultParameter handler keeps refining it.
        /// </summary>
        public void Save<T>(ICostMinimizationResult<T> result)
        {
            // The name starts with "./c", then the minimum cost, then "-vp" when the
            // complex-function export flag is set or "-fast" when it is not. A cost of 1.25
            // without the flag gives "./c1.25-fast".
            var filename = "./c" + result.CostMin.ToString() + ((this._result_contents & CostMinimizationResults.IsAllExportDemandComplexFunction) != 0 ? "-vp" : "-fast");

            // A result whose cost and mode already have a file is not written again.
            if (!this.IO.FileExists(filename + "*"))
            {
                var dim = result.Parameters.Dim;
                var i = 0;
                // The reset handler runs before the loop and again after it, so the result leaves
                // Save in its reset state.
                var f = this._reset_result_parameter;

                if (f != default(Action<object>))
                { f(result); }

                // The loop repeats while i does not exceed ResultLoopCount, some parameters are
                // still not valid, and a handler for UpdateResultParameter exists and returns
                // true. With several handlers attached, only the last one's return value counts.
                // dim can only fall below the dimension when the export flag is set, so in "-fast"
                // mode the loop always runs once.
                do
                {
                    var writeinfo = this._write_info;
                    if (writeinfo != default(Action<TableWriter>))
                    { writeinfo(this.IO.WriterForAbstract); }
                    
                    
                    // From the second pass on, both outputs are marked with the update number, so
                    // repeated passes inside one file can be told apart.
                    if (i > 0)
                    {
                        this.IO.Writer.WriteNextTableItems("RESULT-UPDATE-No.", i).WriteNextLine();
                        this.IO.WriterForAbstract.WriteNextTableItems("RESULT-UPDATE-No.", i).WriteNextLine();
                    }
                    
                    this.WriteParameters(this.IO.Writer);
                    this.WriteParameters(this.IO.WriterForAbstract);
                    result.WriteResult(this.IO.Writer, this._format_real, this._format_exp, this._result_contents);
                    result.WriteResult(this.IO.WriterForAbstract, this._format_real, this._format_exp, this._result_contents_abst);

                    var path = filename;

                    // With the flag set, the name also records validity counts. For example, 3
                    // valid parameters and 1 with a non-empty PValueCheck turn "./c1.25-vp" into
                    // "./c1.25-vp3(1)".
                    if ((this._result_contents &
                        CostMinimizationResults.IsAllExportDemandComplexFunction) != 0)
                    {
                        // This recount is the value the loop condition compares against the full
                        // dimension.
                        dim = Enumerable.Range(0, result.Parameters.Dim)
                            .Count(i2 => result.IsValidParameter(i2));
                        var dim2 = Enumerable.Range(0, result.Parameters.Dim)
                            .Count(i2 => result.PValueCheck(i2).Length > 0);
                        path += dim + "(" + dim2 + ")";
                    }
                    
                    var af = this._additional_name;
                    if (af != null) { path += af.Invoke(); }
                    // Later passes get "-n1", "-n2" and so on, so they do not reuse the first
                    // pass's name.
                    if (i > 0) { path += "-n" + i; }
                    
                    this.IO.Save(path);
                    Consoles.BeepMusicFull(-1, 0.3, false);
                    i++;
                } while (i <= this.ResultLoopCount && dim < result.Parameters.Dim &&
                    this._update_result_parameter != null && this._update_result_parameter(result));
                
                var f2 = this._reset_result_parameter;

                if (f2 != default(Action<object>))
                { f2(result); }
            }
            else
            {
                // The pending data is dropped unsaved, and the call waits ten seconds before
                // returning.
                this.IO.ClearData();
                Thread.Sleep(1000 * 10);
            }
        }
        /// <summary>
        /// Writes every run setting under an "SA-PARAMETERS" separator, in groups broken by blank
        /// lines.
        /// </summary>
        public void WriteParameters(TableWriter writer)
        {
            writer.WriteSeparator("SA-PARAMETERS");

            // Each setting is passed as an expression over the property, so the writer receives
            // the member access itself and not just its value.
            writer.WriteNextLineReferenceInfo(() => this.SALoopCount)
                .WriteNextLineReferenceInfo(() => this.EstimatorLoopCount)
                .WriteNextLineReferenceInfo(() => this.LoadCountDownMax)
                .WriteNextLine()
                .WriteNextLineReferenceInfo(() => this.TempretureCostLimit)
                .WriteNextLineReferenceInfo(() => this.TempretureParameterChange)
                .WriteNextLineReferenceInfo(() => this.TempretureUpdate)
                .WriteNextLineReferenceInfo(() => this.ChangingProbability)
                .WriteNextLineReferenceInfo(() => this.UpdateParametersCount)
                .WriteNextLine()
                .WriteNextLineReferenceInfo(() => this.AdditionalUpdate)
                .WriteNextLineReferenceInfo(() => this.UpdateDelaySpecial)
                .WriteNextLineReferenceInfo(() => this.UpdateDelayEvery)
                .WriteNextLineReferenceInfo(() => this.CheckHessian)
                .WriteNextLine()
                .WriteNextLineReferenceInfo(() => this.ResultLoopCount)
                .WriteNextLineReferenceInfo(() => this.EpsilonForResult)
                .WriteNextLineReferenceInfo(() => this.EpsilonForResultUpdate)
                .WriteNextLineReferenceInfo(() => this.ResultUpdateMode);
        }

        #region Event ResetResultParameter

        /// <summary>
        /// The backing delegate is private so Save can check it for null and call it directly. The
        /// same holds for the other event fields below.
        /// </summary>
        Action<object> _reset_result_parameter;
        /// <summary>
        /// Occurs when [reset result parameter].
        /// </summary>
        public event Action<object> ResetResultParameter { add { this._reset_result_parameter += value; } remove { this._reset_result_parameter -= value; } }

        #endregion

        #region Event UpdateResultParameter

        /// <summary>
        /// Save calls this as a predicate: returning false stops further result updates.
        /// </summary>
        Predicate<object> _update_result_parameter;
        /// <summary>
        /// Occurs when [update result parameter].
        /// </summary>
        public event Predicate<object> UpdateResultParameter { add { this._update_result_parameter += value; } remove { this._update_result_parameter -= value; } }

        #endregion

        #region Event SkipUpdate

        /// <summary>
        /// Invoke checks this before each estimator update. Returning true skips that iteration's
        /// update.
        /// </summary>
        Predicate _skip_update;
        /// <summary>
        /// Occurs when [skip update].
        /// </summary>
        public event Predicate SkipUpdate { add { this._skip_update += value; } remove { this._skip_update -= value; } }

        #endregion

        #region Event WriteInfo

        Action<TableWriter> _write_info;
        /// <summary>
        /// Occurs when [write information].
        /// </summary>
        public event Action<TableWriter> WriteInfo { add { this._write_info += value; } remove { this._write_info -= value; } }

        #endregion

        #region Event AdditionalName

        Func<string> _additional_name;

        /// <summary>
        /// Occurs when [additional name].
        /// </summary>
        public event Func<string> AdditionalName { add { this._additional_name += value; } remove { this._additional_name -= value; } }

        #endregion

        /// <summary>
        /// Reads the settings one by one from the console, each prompt offering the current value
        /// as the default. Later prompts depend on earlier answers.
        /// </summary>
        public void ReadMethodParameters(bool checkResultUpdate = false)
        {
            Console.WriteLine();
            Console.WriteLine("#### Read Parametersof  " + this.ToString() + " ####");
            Console.WriteLine("DIR = " + this.IO.Directory.ToInformation());

            // Answering yes selects the abstract file named "<model> x <data>" as the initial
            // file.
            if (Consoles.ReadValue(true, "load file"))
            {
                this.InitilalFile =
                    this.IO.GetAbstractFile(this._model_name + " x " + this._data_name);
            }
            
            this.ResultLoopCount = Consoles.ReadValue(this.ResultLoopCount, "result loop count");
            // The epsilon levels are asked for only when result updates will happen.
            if (this.ResultLoopCount > 0)
            {
                this.EpsilonForResult = Consoles.ReadValue(this.EpsilonForResult, "result epshilon level");
                this.EpsilonForResultUpdate = Consoles.ReadValue(this.EpsilonForResultUpdate, "result epshilon update level");
            }
            
            Console.WriteLine();
            
            this.ResultUpdateMode = Consoles.ReadValue(this.ResultUpdateMode, "result update mode");

            
            // Result update mode turns on the complex-function export and sets the countdown
            // maximum to 0, skipping every annealing prompt. The flag is only ever added here,
            // never cleared.
            if (this.ResultUpdateMode)
            {
                this.LoadCountDownMax = 0;
                this.ResultContents |= CostMinimizationResults.IsAllExportDemandComplexFunction;
            }
            else
            {
                Console.WriteLine();

                // This answer is used twice: it enables the complex-function export and becomes
                // the default for the Hessian check below.
                var allowLongCalcuration = Consoles.ReadValue(false, "allow long calcuration");
                if (allowLongCalcuration)
                {
                    this.ResultContents |= CostMinimizationResults.IsAllExportDemandComplexFunction;
                }
                
                this.LoadCountDownMax = Consoles.ReadValue(this.LoadCountDownMax, "load count down");

                Console.WriteLine();

                // A countdown maximum of 0 skips all estimator and temperature settings.
                if (this.LoadCountDownMax != 0)
                {
                    this.EstimatorLoopCount = Consoles.ReadValue(this.EstimatorLoopCount, "estimator loop count");

                    this.TempretureCostLimit = Consoles.ReadValue(this.TempretureCostLimit, "tempreture cost limitation");
                    this.TempretureParameterChange = Consoles.ReadValue(this.TempretureParameterChange, "tempreture changing level");
                    this.TempretureUpdate = Consoles.ReadValue(this.TempretureUpdate, "tempreture update level");

                    Console.WriteLine();

                    this.AdditionalUpdate = Consoles.ReadValue(this.AdditionalUpdate, "additional update");

                    // The changing probability is asked for only when additional update is off.
                    if (!this.AdditionalUpdate)
                    {
                        this.ChangingProbability = Consoles.ReadValue(this.ChangingProbability, "tempreture changing probability");
                    }

                    this.UpdateDelaySpecial = Consoles.ReadValue(this.UpdateDelaySpecial, "specialize in delay values");

                    if (this.UpdateDelaySpecial)
                    {
                        this.UpdateDelayEvery = Consoles.ReadValue(this.UpdateDelayEvery, "specialize in delay values");
                    }
                    else
                    {
                        // Here the default offered is 1, not the current value.
                        this.UpdateParametersCount = Consoles.ReadValue(1d, "update parameters count (average)");
                    }
                    // The default comes from the long-calculation answer, not from the current
                    // setting.
                    this.CheckHessian = Consoles.ReadValue(allowLongCalcuration, "check hessian");

                    Console.WriteLine();
                }
            }
        }

        /// <summary>
        /// Runs the annealing loop. Both the estimator and the callback are required.
        /// </summary>
        public void Invoke<T>(ICostMinimizationMethod<T> estimator,
            Predicate updateInitialValues)
        {
            Checker.ArgumentNotNull(estimator);
            Checker.ArgumentNotNull(updateInitialValues);

            Console.WriteLine("Start Simulated Annealing");

            // The loop starts at 1 and stops before SALoopCount. With the default of int.MaxValue,
            // it in practice ends only when updateInitialValues returns false.
            for (var i = 1; i < this.SALoopCount; i++)
            {
                
                // Each pass first saves the current result, so the starting result is saved before
                // any update.
                this.Save(estimator.Result);

                if (this._skip_update != default(Predicate) && this._skip_update())
                { continue; }

                // In result update mode nothing is recomputed, so each pass only saves again. Once
                // the file exists, each such Save clears the data and waits ten seconds.
                if (this.ResultUpdateMode) { continue; }
                // The caller supplies new initial values. Returning false ends the run.
                if (!updateInitialValues()) { break; }

                Console.WriteLine("SA No." + i + " Calcurating . . .");
                estimator.UpdateResult();
            }
            Console.WriteLine("Complete Estimation");
        }
        #endregion

        /// <summary>
        /// This text appears in the console header that ReadMethodParameters prints.
        /// </summary>
        public sealed override string ToString()
        {
            return base.ToTypeString() + ":" + this._model_name;
        }
    }
}
