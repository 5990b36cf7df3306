/*
 * Builds a WinForms window that forwards each button click and the instrument-type choice to one
 * IacCommModel and redraws itself from that model. The constructor fills the type box from the
 * model's type names, wires the click handlers and lays out the controls. It then subscribes to
 * the model's PropertyChanged, so any change, whatever property it names, leads to ShowModel.
 * ShowModel rereads every value the window shows. Changes raised on another thread are queued to
 * the window's thread first, and one direct call at the end of construction makes the first view
 * match the model.
 */
using System.Windows.Forms;

namespace LorneNor
{
    /// <summary>
    /// Main window: offers the commands of an IacCommModel and shows its state.
    /// </summary>
    public class MainWindow : Form
    {
        /// <summary>
        /// Created with the window and used only through it, so each window has its own model.
        /// </summary>
        private readonly IacCommModel model = new IacCommModel();
        private readonly ComboBox instrumentType = new ComboBox { Name = "instrumentType", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button connect = new Button { Name = "connect", Text = "Connect" };
        private readonly Button disconnect = new Button { Name = "disconnect", Text = "Disconnect" };
        private readonly Button requestData = new Button { Name = "requestData", Text = "Request Data", AutoSize = true };
        private readonly Button clearSession = new Button { Name = "clearSession", Text = "Clear Session", AutoSize = true };
        private readonly Button clear = new Button { Name = "clear", Text = "Clear" };
        private readonly Label state = new Label { Name = "state", Dock = DockStyle.Top, AutoSize = true };
        private readonly TextBox xmlData = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public MainWindow()
        {
            this.Text = "LorneNor";
            this.Width = 800;
            this.Height = 600;

            // Index 0 holds type number 1 and index 1 holds type number 2, which is why
            // SelectedIndex is set from the type number minus one here and in ShowModel.
            this.instrumentType.Items.Add(this.model.GetInstrumentTypeTypeAsStringByTypeNum(1));
            this.instrumentType.Items.Add(this.model.GetInstrumentTypeTypeAsStringByTypeNum(2));
            // This is set before the SelectedIndexChanged handler is attached, so this first
            // selection does not call back into the model.
            this.instrumentType.SelectedIndex = (int)this.model.InstrumentTypeType - 1;
            // The items are in type-number order, so the number is the index plus one.
            this.instrumentType.SelectedIndexChanged += (sender, e) =>
                this.model.InstrumentTypeTypeSelect(this.instrumentType.SelectedIndex + 1);

            // The buttons only forward to the model. Whether each may be pressed is decided in
            // ShowModel from CanConnectExecute and CanCommandsExecute.
            this.connect.Click += (sender, e) => this.model.OnConnectCommandExecute();
            this.disconnect.Click += (sender, e) => this.model.OnDisconnectCommandExecute();
            this.requestData.Click += (sender, e) => this.model.OnRequestDataCommandExecute();
            this.clearSession.Click += (sender, e) => this.model.OnClearSessionCommandExecute();
            this.clear.Click += (sender, e) => this.model.OnClearCommandExecute();

            // With AutoSize the panel grows to hold its row of controls, and it wraps them onto
            // more rows when the window is too narrow.
            var commands = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            commands.Controls.AddRange(new Control[] {
                this.instrumentType, this.connect, this.disconnect, this.requestData, this.clearSession, this.clear });
            // Docking starts from the last control added, so the commands go on top and the text fills the rest.
            this.Controls.AddRange(new Control[] { this.xmlData, this.state, commands });

            // Server callbacks arrive on other threads; the window is only touched on its own.
            this.model.PropertyChanged += (sender, e) =>
            {
                // InvokeRequired is true when the event is raised on a thread other than the
                // window's. BeginInvoke queues ShowModel without waiting for it, so the raising
                // thread goes on at once.
                if (this.InvokeRequired)
                    this.BeginInvoke((MethodInvoker)this.ShowModel);
                else
                    this.ShowModel();
            };
            // Without this call, the buttons and label would stay in their default state until the
            // model's first change.
            this.ShowModel();
        }

        /// <summary>
        /// Rereads all shown state rather than only the changed property, so the outcome does not
        /// depend on which event came or in what order.
        /// </summary>
        private void ShowModel()
        {
            // If the index differs, this raises SelectedIndexChanged, which passes the same type
            // number back to InstrumentTypeTypeSelect.
            this.instrumentType.SelectedIndex = (int)this.model.InstrumentTypeType - 1;
            this.connect.Enabled = this.model.CanConnectExecute();
            // One flag gates Disconnect, Request Data and Clear Session together. Clear and the
            // type box are never disabled here.
            this.disconnect.Enabled = this.requestData.Enabled = this.clearSession.Enabled = this.model.CanCommandsExecute();
            // InstrumentVersionAsString throws until the server has given a version.
            string version = this.model.InstrumentVersion == null ? "" : this.model.InstrumentVersionAsString;
            // The label is AutoSize, so it grows to fit these seven lines.
            this.state.Text = string.Join("\n",
                "Client version: " + this.model.IacCommModelVersion,
                "Client id: " + this.model.ClientGUID,
                "Connected: " + this.model.ConnectedState,
                "Instrument type: " + this.model.InstrumentTypeTypeAsString,
                "Serial number: " + this.model.SerialNumber,
                "Instrument version: " + version,
                "Data length: " + this.model.XmlDataStringLengthAsString);
            // The whole text is replaced on each property change, even when the data itself did
            // not change.
            this.xmlData.Text = this.model.XmlDataString;
        }
    }
}
