/*
 * Abstract command base that holds the options shared by profiling modes: an API-control flag,
 * core profiler sub-options, service-messaging sub-options and a three-state collect-from-start
 * switch. The private readonly fields carry the command-line attributes, and public read-only
 * properties expose them. StartImmediately and StartImmediatelySpecified reduce the three-state
 * enum to two booleans. Subclasses supply ProfileTypeOption.
 */
using System;
using System.Linq.Expressions;
using JetBrains.CommandLine.Interop.Profiler;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    public abstract class DefaultModeCommand : BaseModeCommand, Interafaces.IDefaultModeCommand
    {
        protected DefaultModeCommand()
        {
        }

        /// <summary>
        /// Forwards the shared settings to BaseModeCommand in that constructor's own parameter
        /// order, with the location first and the timeout second. Only myUseApi is set here, so
        /// myCoreOptions and myOptions stay null and myStartImmediately stays NotSpecified.
        /// </summary>
        protected DefaultModeCommand(TimeSpan? takeSnapshotTimeout, bool transparentExitCodeOption, string storeSnapshotLocation, bool useApi, bool noCheckForUpdates)
            : base(storeSnapshotLocation, takeSnapshotTimeout, transparentExitCodeOption, noCheckForUpdates)
        {
            myUseApi = useApi;
        }

        /// <summary>
        /// Both name getters are static, so callers can name an option without an instance. Each
        /// lambda selects the private field, which ties the returned name to that field's option
        /// declaration.
        /// </summary>
        public static string GetUseApiParamName(IOptionFormatter formatter) => formatter.TryFormatName<DefaultModeCommand, bool>(x => x.myUseApi);

        public static string StartImmediatelyParamName(IOptionFormatter formatter) => formatter.TryFormatName<DefaultModeCommand, CollectDataFromStartEnum>(x => x.myStartImmediately);

        public MessagingServiceOptions MessagingOptions => myOptions;

        public bool UseApi => myUseApi;

        /// <summary>
        /// NotSpecified is the enum's zero value and so the field's default, which makes an omitted
        /// option give true here. For example, NotSpecified gives true, On gives true and Off gives
        /// false, while StartImmediatelySpecified is false only for NotSpecified.
        /// </summary>
        public bool StartImmediately => myStartImmediately != CollectDataFromStartEnum.Off;

        public bool StartImmediatelySpecified => myStartImmediately != CollectDataFromStartEnum.NotSpecified;

        public IProfilerCoreOptions CoreOptions => myCoreOptions;

        #region CommandLineMapper

        [OptionOrder(3000), BoolOption("use-api", HelpText = "Control profiling session using the API")]
        readonly bool myUseApi;

        [OptionOrder(3000), SubOptions]
        readonly ProfilerCoreOptions myCoreOptions;

        [OptionOrder(3000), SubOptions]
        readonly MessagingServiceOptions myOptions;

        enum CollectDataFromStartEnum
        {
            [UnavailableOptionFilter]
            NotSpecified,

            [System.ComponentModel.DataAnnotations.Display(Name = "on")]
            On,

            [System.ComponentModel.DataAnnotations.Display(Name = "off")]
            Off
        }

        [OptionOrder(3000), EnumOption("collect-data-from-start", typeof(CollectDataFromStartEnum), HelpText = "Start collecting data right after the start of profiling session. By default, on.\nIgnored if either --use-api or --service-input=null is specified")]
        readonly CollectDataFromStartEnum myStartImmediately;

        #endregion

        public abstract Interafaces.IProfileTypeOptions ProfileTypeOption { get; }
    }
}
