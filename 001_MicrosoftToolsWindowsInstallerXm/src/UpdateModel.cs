using System;
using System.ComponentModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    /// <summary>
    /// Update check state, driven by the engine's DetectUpdate events.
    /// </summary>
    public class UpdateModel : INotifyPropertyChanged
    {
        private UpdateState state;

        public event PropertyChangedEventHandler PropertyChanged;

        public UpdateModel(Model model, BootstrapperApplication ba)
        {
            ba.DetectUpdateBegin += (s, e) =>
            {
                // The engine reads the update feed only when answered Ok; only the full UI offers the update,
                // and the detect repeated after the feed failed skips it, keeping Failed.
                if (State == UpdateState.Failed)
                    return;
                State = UpdateState.Checking;
                if (model.Command.Display == Display.Full && model.Command.Action != LaunchAction.Uninstall)
                    e.Result = Result.Ok;
            };
            ba.DetectUpdate += (s, e) =>
            {
                // The feed is sorted newest first, so the first entry decides.
                if (e.Version > model.Version)
                {
                    ServerVersion = e.Version;
                    model.Engine.SetUpdate(null, e.UpdateLocation, e.Size, UpdateHashType.None, null);
                    State = UpdateState.Available;
                }
                else
                {
                    State = UpdateState.Current;
                }
                e.Result = Result.Ok;
            };
            ba.DetectUpdateComplete += (s, e) =>
            {
                if (e.Status < 0)
                    State = UpdateState.Failed;
                else if (State == UpdateState.Checking)
                    State = UpdateState.Current;
            };
        }

        public Version ServerVersion { get; private set; }

        public UpdateState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                }
            }
        }
    }
}
