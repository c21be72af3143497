/*
 * Collects the server, user name and password, and signs in through two hops.
 * LoginToBackendServices asks the load balancer for the account status and a service ip:port, then
 * starts an asynchronous TCP connect. OnConnected, running on a pool thread, exchanges a version
 * check, registers the socket with the remoting layer and sends the login. The server's answer
 * arrives through ReportLoginResult, which marshals either to OnConnectSuccess (save settings,
 * close with OK) or to OnConnectError (restore the form, show the message, possibly exit). These
 * steps and Cancel all serialize on m_Mutex, and setting m_Socket to null is how Cancel tells a
 * pending connect to give up.
 */
#region Imports

using System;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Configuration;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using RemotingTypes;
using Viper;
using Utils;

#endregion Imports

namespace ViperClient
{
    /// <summary>
    /// Summary description for LoginForm.
    /// </summary>
    public class LoginForm : System.Windows.Forms.Form,
        RemotingTypes.IEndPoint, RemotingTypes.IClientLogin
    {
        #region Event Methods

        /// <summary>
        /// Runs under m_Mutex so it cannot interleave with OnConnected. It can still get the lock
        /// while OnConnected waits for the version reply, because Monitor.Wait releases it.
        /// </summary>
        void buttonCancel_Click(object sender, System.EventArgs e)
        {
            lock (m_Mutex)
            {
                Text = "Viper - cancelling connection...";
                buttonCancel.Enabled = false;
                
                // When a remoting connection already exists, cleanup goes through RemoveConnection
                // and m_Socket is only cleared. Either way, the null m_Socket is what OnConnected
                // checks to abandon the attempt.
                if (Globals.RemotingConnection != null)
                {
                    RemoteCommandHelper.CInvokeManager.RemoveConnection(Globals.RemotingConnection);
                    m_Socket = null;
                }
                else if (m_Socket != null)
                {
                    // Shutdown is called only on a connected socket, since on a socket that is
                    // still connecting it throws SocketException.
                    if (m_Socket.Connected)
                    {
                        m_Socket.Shutdown(SocketShutdown.Send);
                    }
                    m_Socket.Close();
                    m_Socket = null;
                }

                RestoreLoginForm();
            }

        }

        /// <summary>
        /// Only UserException is caught here. LoginToBackendServices wraps each BusinessException
        /// into one, so bad addresses, failed lookups and rejected statuses all end as a message
        /// box.
        /// </summary>
        private void buttonLogin_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                LoginToBackendServices();
            }
            catch (Viper.UserException ue)
            {
                MessageBox.Show(ue._UserMessage, ue._MessageHeader);
            }

            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void buttonOptions_Click(object sender, System.EventArgs e)
        {
            ShowOptions();
        }

        /// <summary>
        /// Each link opens a URL read from the application settings with the shell's default
        /// handler.
        /// </summary>
        void link_Register_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(ConfigurationManager.AppSettings["registrationUrl"]);
        }

        private void lnkReportBug_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(ConfigurationManager.AppSettings["ReportBugUrl"]);
        }

        private void lnkFaq_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(ConfigurationManager.AppSettings["troubleshootUrl"]);
        }
        #endregion Event Methods

        #region Variables

        /// <summary>
        /// Form height without the options panel, taken in LoginForm_Load. ShowOptions always sets
        /// the height from this base, so repeated toggles never add up.
        /// </summary>
        private int m_iFormHeight;

        private System.Windows.Forms.Panel panelCredentials;

        private System.Windows.Forms.TextBox textBoxPassword;

        private System.Windows.Forms.TextBox textBoxLogin;

        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.LinkLabel link_Register;

        private System.Windows.Forms.LinkLabel lnkFaq;

        /// <summary>
        /// Signatures for OnConnectError and OnConnectSuccess, used to call them on the UI thread
        /// through Invoke and BeginInvoke from socket and remoting callbacks.
        /// </summary>
        private delegate void ConnectError(string sErrorMessage, bool bFatal);

        private delegate void ConnectSuccess();

        private System.Windows.Forms.LinkLabel lnkReportBug;

        private System.Windows.Forms.CheckBox checkBoxRemember;

        private System.Windows.Forms.Button buttonLogin;

        private System.Windows.Forms.Label label3;

        private System.Windows.Forms.Button buttonCancel;

        private System.Windows.Forms.TextBox textBoxServer;

        private System.Windows.Forms.Panel panelOptions;

        private System.Windows.Forms.Button buttonOptions;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #endregion Variables

        #region Client Socket

        /// <summary>
        /// Service address and port parsed from the load balancer's reply and used for the TCP
        /// connect.
        /// </summary>
        private IPAddress m_ip;
        private int m_iPort;
        private Socket m_Socket;
        /// <summary>
        /// Set from the constructor. When it is true and credentials are remembered, LoginForm_Load
        /// starts the login itself.
        /// </summary>
        private bool m_bAutoConnect;
        /// <summary>
        /// Copies of the credentials taken on the UI thread, because OnConnected and
        /// ReportLoginResult run elsewhere and must not read the text boxes.
        /// </summary>
        private string m_sLogin;
        private string m_sPassword;

        /// <summary>
        /// Used only as a monitor through lock and Monitor.Wait, never through WaitOne, and closed
        /// in Dispose.
        /// </summary>
        private Mutex m_Mutex;

        /// <summary>
        /// Returns the form to its idle state, with Login shown in place of Cancel and both panels
        /// and Options re-enabled. Cancel and the error paths all end here.
        /// </summary>
        private void RestoreLoginForm()
        {
            Text = "Viper - connection properties";

            buttonCancel.Visible = false;
            buttonLogin.Visible = true;
            buttonOptions.Enabled = true;
            buttonCancel.Enabled = true;

            panelOptions.Enabled = true;
            panelCredentials.Enabled = true;
        }

        /// <summary>
        /// Set when the load balancer reports status 'invalid'. The login still goes ahead, and
        /// callers read the flag through _IsSubscriptionInvalid.
        /// </summary>
        private bool _isSubscriptionInvalid = false;

        public bool _IsSubscriptionInvalid
        {
            get { return _isSubscriptionInvalid; }
        }

        private void LoginToBackendServices()
        {
            lock (m_Mutex)
            {
                try
                {
                    // A fresh load balancer client is made for each attempt, and its channel is
                    // closed right after the single FetchUrl call, before the reply is parsed.
                    LoadBalancerServerClient lbClient = new LoadBalancerServerClient(textBoxServer.Text);
                    lbClient.OpenChannel();
                    string endpointSignInAccount = lbClient.FetchUrl(textBoxLogin.Text, textBoxPassword.Text);
                    lbClient.CloseChannel();

                    string[] splitServiceUrl;

                    try
                    {
                        string[] delimiterFormat = { ";"};
                        string[] delimiterIP = { ":"};

                        // Empty fields are dropped, so bits[1] is the status and bits[2] is
                        // ip:port. For a reply 'x;valid;<ip>:9000' the status is 'valid' and the
                        // port is 9000. Fewer than three non-empty fields, or fewer than two parts
                        // after splitting on ':', raise IndexOutOfRangeException, which the catch
                        // below turns into a BusinessException.
                        string[] bits = endpointSignInAccount.Split(delimiterFormat, StringSplitOptions.RemoveEmptyEntries);
                        string userStatus = bits[1];

                        splitServiceUrl = bits[2].Split(delimiterIP, StringSplitOptions.RemoveEmptyEntries);

                        // 'valid' and 'invalid' both go on to connect, and so does any status
                        // outside these five cases. The three error statuses throw
                        // BusinessException, which skips the inner catch and reaches the outer
                        // one.
                        switch (userStatus)
                        {
                            case "valid":
                                break;

                            case "invalid":
                                _isSubscriptionInvalid = true;
                                break;

                            case "dberror_accountid":
                                throw new BusinessException("dberror_accountid", null, "A database error occurred while Viper was checking your username and password.");

                            case "notfound":
                                throw new BusinessException("notfound", null, "Your username and password details were not found. Please try again.");

                            case "dberror_accountvalidity":
                                throw new BusinessException("dberror_accountvalidity", null, "A database error occurred while Viper was cheking your subscription details.");
                        }

                        // IPAddress.Parse raises FormatException for a bad address.
                        // Convert.ToInt32 raises FormatException or OverflowException for a bad
                        // port.
                        m_ip = IPAddress.Parse(splitServiceUrl[0]);
                        m_iPort = Convert.ToInt32(splitServiceUrl[1]);
                    }
                    catch (Exception iore) when (iore is IndexOutOfRangeException || iore is FormatException || iore is OverflowException)
                    {
                        throw new BusinessException("LoginForm.Connect()" + iore.GetType().Name, iore, "Apologies - Communication cannot be established with the Viper Server due to a malformed server address. Please contact Viper support (support@vendor.example) and quote this error.");
                    }

                    // From here the form is in its connecting state, with Cancel in place of Login
                    // and the inputs disabled, until RestoreLoginForm runs or the form closes.
                    Text = "Viper - connecting to server...";
                    buttonCancel.Visible = true;
                    buttonLogin.Visible = false;
                    buttonOptions.Enabled = false;
                    panelOptions.Enabled = false;
                    panelCredentials.Enabled = false;

                    m_sLogin = textBoxLogin.Text;
                    m_sPassword = textBoxPassword.Text;
                    // IPv4 TCP socket. The connect completes in OnConnected, which also receives
                    // the socket as its state so it can close it even after Cancel clears
                    // m_Socket.
                    m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    IPEndPoint EndPoint = new IPEndPoint(m_ip, m_iPort);
                    m_Socket.BeginConnect(EndPoint, new AsyncCallback(OnConnected), m_Socket);
                }
                catch (BusinessException ex)
                {
                    // Every BusinessException from the load balancer client or from the parsing
                    // above leaves as a UserException for the caller to show.
                    throw new UserException(ex.Message, ex.InnerException);
                }
            }
        }

        public void Disconnected(object Connection, bool bGraceful)
        {
            // Invoke runs each UI step on the UI thread and waits for it.
            // Globals.RemotingConnection is cleared between the two steps, so a new login starts
            // without the old connection.
            this.Invoke(new MethodInvoker(RestoreLoginForm));
            Globals.RemotingConnection = null;

            this.Invoke(new MethodInvoker(DisconnectedMessage));
        }

        public void DisconnectedMessage()
        {
            MessageBox.Show(this, "Disconnected from server. This can be a server problem or network problem.\r\nPlease try to connect again.", "Connection lost", MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Completion of BeginConnect. A null m_Socket means Cancel ran before the connect
        /// finished, so the socket passed as state is closed and the form is restored.
        /// </summary>
        public void OnConnected(IAsyncResult AsyncResult)
        {
            lock (m_Mutex)
            {
                if (m_Socket == null)
                {
                    ((Socket)AsyncResult.AsyncState).Close();
                    this.Invoke(new MethodInvoker(RestoreLoginForm));
                    return;
                }

                try
                {
                    m_Socket.EndConnect(AsyncResult);
                    // The proxy implements the four server interfaces. It is stored in
                    // Globals.RemotingConnection before the handshake, so from here on Cancel
                    // removes it through RemoveConnection.
                    Globals.RemotingConnection = RemoteCommandHelper.CProxyFactory.CreateProxy(new Type[4]
						{
							typeof(RemotingTypes.IServerLogin),
							typeof(RemotingTypes.IServerSearch),
							typeof(RemotingTypes.IServerPublish),
                            typeof(RemotingTypes.IServerCaptcha)
						});


                    //Send version to the server and wait for reply; the wait lets Cancel take the lock
                    byte[] bArr = new byte[1];
                    // The client version 100 goes out as the four bytes from
                    // BitConverter.GetBytes, and the server answers with a single byte. Each 10 ms
                    // wait re-checks m_Socket, so a Cancel during the wait ends the loop.
                    m_Socket.Send(BitConverter.GetBytes(100));
                    while (m_Socket != null && !m_Socket.Poll(0, SelectMode.SelectRead))
                        Monitor.Wait(m_Mutex, 10);
                    if (m_Socket == null)
                    {
                        ((Socket)AsyncResult.AsyncState).Close();
                        return;
                    }
                    // Receive returns 0 when the server has closed the connection. That case is
                    // turned into ConnectionReset and reported through the catch below.
                    if (m_Socket.Receive(bArr) == 0)
                        throw new SocketException((int)SocketError.ConnectionReset);

                    // ToBoolean treats any non-zero byte as true. A zero byte means the version
                    // was refused, and the error is passed as fatal so OnConnectError exits the
                    // application.
                    if (!BitConverter.ToBoolean(bArr, 0))
                    {
                        m_Socket.Close();
                        this.BeginInvoke(new ConnectError(OnConnectError), new object[2] { "Your version of the Viper Client application is outdated.\nPlease download and install the latest version from the Viper web site.", true });
                        return;
                    }

                    // With linger on for 5 seconds, closing the socket waits up to that long for
                    // queued data to be sent.
                    m_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 5));

                    // The socket, the proxy and this form are registered together before Login is
                    // sent. OnConnectSuccess later removes the form as a receiver.
                    RemoteCommandHelper.CInvokeManager.AddConnection(m_Socket, Globals.RemotingConnection, this, false);
                                        
                    IServerLogin login = (IServerLogin)Globals.RemotingConnection;
                    login.Login(m_sLogin, m_sPassword);
                }
                catch (SocketException se)
                {
                    // BeginInvoke queues OnConnectError without waiting. Invoke here would block
                    // while this thread holds m_Mutex, which OnConnectError also locks on the UI
                    // thread. Socket errors are passed as non-fatal, so the user can retry.
                    m_Socket.Close();
                    this.BeginInvoke(new ConnectError(OnConnectError), new object[2] { Utils.General.BuildExceptionMessage(se), false });
                }
            }

        }

        /// <summary>
        /// Runs on the UI thread through ReportLoginResult. Server and credentials are saved with
        /// Port reset to 0, and the form detaches itself from the connection before closing with
        /// OK.
        /// </summary>
        public void OnConnectSuccess()
        {
            lock (m_Mutex)
            {
                Settings.Connection.RememberCredentials = checkBoxRemember.Checked;
                Settings.Connection.Port = 0;
                Settings.Connection.ServerName = textBoxServer.Text;
                Settings.Connection.UserName = textBoxLogin.Text;
                Settings.Connection.Password = textBoxPassword.Text;

                // ReportLoginResult sets MasterDocuments before invoking this method, so a
                // non-null list means the server returned documents to restore.
                if (Settings.Search.MasterDocuments != null)
                {
                    Settings.Search.RestoreSession = true;
                }

                RemoteCommandHelper.CInvokeManager.RemoveReceiver(Globals.RemotingConnection, this);
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Shared end of every failed attempt. The remoting connection is removed if one exists,
        /// the form returns to idle and the message is shown. bFatal, true only for a refused
        /// version, then exits the application.
        /// </summary>
        public void OnConnectError(string sErrorMessage, bool bFatal)
        {
            lock (m_Mutex)
            {
                if (Globals.RemotingConnection != null)
                {
                    RemoteCommandHelper.CInvokeManager.RemoveConnection(Globals.RemotingConnection);
                    Globals.RemotingConnection = null;
                }

                RestoreLoginForm();

                MessageBox.Show(this, sErrorMessage, "Error connecting to server", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                if (bFatal)
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// The server's reply to Login. Account data is stored before the synchronous Invoke so
        /// OnConnectSuccess sees it, and a failure passes the server's message as a non-fatal
        /// error.
        /// </summary>
        public void ReportLoginResult(bool bOk, MasterDocument[] RestoredDocuments, UserAccountType Type, string sMessage, int accountId)
        {
            if (bOk)
            {
                Settings.AccountID = accountId;
                Globals._UserName = m_sLogin;
                Settings.AccountType = Type;
                Settings.Search.MasterDocuments = RestoredDocuments;

                this.Invoke(new ConnectSuccess(OnConnectSuccess));
            }
            else
            {
                this.Invoke(new ConnectError(OnConnectError), new object[2] { sMessage, false });
            }
        }

        #endregion Client Socket

        #region GUI Methods

        /// <summary>
        /// Toggles the options panel and sets the height from m_iFormHeight, adding
        /// panelOptions.Height when the panel is shown. With the designer's 40-pixel panel, the
        /// form is 40 pixels taller while the panel is open.
        /// </summary>
        private void ShowOptions()
        {
            if (panelOptions.Visible)
            {
                panelOptions.Visible = false;
                buttonOptions.Text = "Options>>";
                this.Height = this.m_iFormHeight;
            }
            else
            {
                panelOptions.Visible = true;
                buttonOptions.Text = "Options<<";
                this.Height = this.m_iFormHeight + panelOptions.Height;
            }
        }

        #endregion GUI Methods

        #region Constructor/Destructor

        public LoginForm(bool bAutoConnect)
        {
            this.m_Mutex = new Mutex();
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            m_bAutoConnect = bAutoConnect;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The monitor object is closed only on the disposing path.
                m_Mutex.Close();
            }
            base.Dispose(disposing);
        }

        #endregion Constructor/Destructor

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this.buttonLogin = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.panelOptions = new System.Windows.Forms.Panel();
            this.textBoxServer = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOptions = new System.Windows.Forms.Button();
            this.panelCredentials = new System.Windows.Forms.Panel();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxLogin = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxRemember = new System.Windows.Forms.CheckBox();
            this.link_Register = new System.Windows.Forms.LinkLabel();
            this.lnkFaq = new System.Windows.Forms.LinkLabel();
            this.lnkReportBug = new System.Windows.Forms.LinkLabel();
            this.panelOptions.SuspendLayout();
            this.panelCredentials.SuspendLayout();
            this.SuspendLayout();
            this.buttonLogin.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonLogin.Location = new System.Drawing.Point(199, 157);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new System.Drawing.Size(75, 23);
            this.buttonLogin.TabIndex = 0;
            this.buttonLogin.Text = "Login";
            this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
            this.label3.Location = new System.Drawing.Point(8, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 16);
            this.label3.TabIndex = 5;
            this.label3.Text = "Server:";
            this.panelOptions.Controls.Add(this.textBoxServer);
            this.panelOptions.Controls.Add(this.label3);
            this.panelOptions.Location = new System.Drawing.Point(0, 112);
            this.panelOptions.Name = "panelOptions";
            this.panelOptions.Size = new System.Drawing.Size(355, 40);
            this.panelOptions.TabIndex = 3;
            this.textBoxServer.Location = new System.Drawing.Point(80, 8);
            this.textBoxServer.Name = "textBoxServer";
            this.textBoxServer.Size = new System.Drawing.Size(267, 20);
            this.textBoxServer.TabIndex = 0;
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonCancel.Location = new System.Drawing.Point(199, 157);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.buttonOptions.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonOptions.Location = new System.Drawing.Point(280, 157);
            this.buttonOptions.Name = "buttonOptions";
            this.buttonOptions.Size = new System.Drawing.Size(75, 23);
            this.buttonOptions.TabIndex = 1;
            this.buttonOptions.Text = "Options";
            this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
            this.panelCredentials.Controls.Add(this.textBoxPassword);
            this.panelCredentials.Controls.Add(this.textBoxLogin);
            this.panelCredentials.Controls.Add(this.label2);
            this.panelCredentials.Controls.Add(this.label1);
            this.panelCredentials.Controls.Add(this.checkBoxRemember);
            this.panelCredentials.Location = new System.Drawing.Point(0, 8);
            this.panelCredentials.Name = "panelCredentials";
            this.panelCredentials.Size = new System.Drawing.Size(355, 96);
            this.panelCredentials.TabIndex = 2;
            this.textBoxPassword.Location = new System.Drawing.Point(80, 42);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(267, 20);
            this.textBoxPassword.TabIndex = 1;
            this.textBoxLogin.Location = new System.Drawing.Point(80, 10);
            this.textBoxLogin.Name = "textBoxLogin";
            this.textBoxLogin.Size = new System.Drawing.Size(267, 20);
            this.textBoxLogin.TabIndex = 0;
            this.label2.Location = new System.Drawing.Point(8, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(64, 16);
            this.label2.TabIndex = 11;
            this.label2.Text = "Password:";
            this.label1.Location = new System.Drawing.Point(8, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 16);
            this.label1.TabIndex = 10;
            this.label1.Text = "User name:";
            this.checkBoxRemember.Location = new System.Drawing.Point(80, 74);
            this.checkBoxRemember.Name = "checkBoxRemember";
            this.checkBoxRemember.Size = new System.Drawing.Size(176, 16);
            this.checkBoxRemember.TabIndex = 2;
            this.checkBoxRemember.Text = "Remember these credentials";
            this.link_Register.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.link_Register.AutoSize = true;
            this.link_Register.Location = new System.Drawing.Point(53, 197);
            this.link_Register.Name = "link_Register";
            this.link_Register.Size = new System.Drawing.Size(249, 13);
            this.link_Register.TabIndex = 12;
            this.link_Register.TabStop = true;
            this.link_Register.Text = "To register a new account, please visit our website.";
            this.link_Register.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_Register_LinkClicked);
            this.lnkFaq.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lnkFaq.AutoSize = true;
            this.lnkFaq.BackColor = System.Drawing.Color.Transparent;
            this.lnkFaq.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lnkFaq.Location = new System.Drawing.Point(141, 220);
            this.lnkFaq.Name = "lnkFaq";
            this.lnkFaq.Size = new System.Drawing.Size(63, 14);
            this.lnkFaq.TabIndex = 14;
            this.lnkFaq.TabStop = true;
            this.lnkFaq.Text = "Viper FAQs";
            this.lnkFaq.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkFaq_LinkClicked);
            this.lnkReportBug.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lnkReportBug.AutoSize = true;
            this.lnkReportBug.BackColor = System.Drawing.Color.Transparent;
            this.lnkReportBug.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lnkReportBug.Location = new System.Drawing.Point(87, 220);
            this.lnkReportBug.Name = "lnkReportBug";
            this.lnkReportBug.Size = new System.Drawing.Size(108, 14);
            this.lnkReportBug.TabIndex = 13;
            this.lnkReportBug.TabStop = true;
            this.lnkReportBug.Text = "Report Bug / Problem";
            this.lnkReportBug.Visible = false;
            this.lnkReportBug.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkReportBug_LinkClicked);
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(359, 242);
            this.Controls.Add(this.lnkFaq);
            this.Controls.Add(this.lnkReportBug);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.panelOptions);
            this.Controls.Add(this.panelCredentials);
            this.Controls.Add(this.link_Register);
            this.Controls.Add(this.buttonOptions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Viper - connection properties";
            this.Load += new System.EventHandler(this.LoginForm_Load);
            this.panelOptions.ResumeLayout(false);
            this.panelOptions.PerformLayout();
            this.panelCredentials.ResumeLayout(false);
            this.panelCredentials.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void LoginForm_Load(object sender, System.EventArgs e)
        {
            // The base height is taken before ShowOptions runs, so it excludes the options panel.
            // The server name and, when remembered, the credentials are then filled from Settings.
            this.m_iFormHeight = this.Height - this.panelOptions.Height;

            ShowOptions();

            textBoxServer.Text = Settings.Connection.ServerName;

            checkBoxRemember.Checked = Settings.Connection.RememberCredentials;
            buttonCancel.Visible = false;
            buttonLogin.Visible = true;

            if (Settings.Connection.RememberCredentials)
            {
                textBoxLogin.Text = Settings.Connection.UserName;
                textBoxPassword.Text = Settings.Connection.Password;
                if (m_bAutoConnect)
                {
                    // Load runs before the form first appears, so Show makes it visible for the
                    // connecting state during the automatic login.
                    Show();
                    try
                    {
                        LoginToBackendServices();
                    }
                    catch (Viper.UserException ue)
                    {
                        MessageBox.Show(ue._UserMessage, ue._MessageHeader);
                    }
                }
            }
            // ShowOptions runs once more after the settings are loaded, toggling the panel again.
            ShowOptions();
        }
    }
}
