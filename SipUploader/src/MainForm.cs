/*
 * Main window: it loads a level file into a Project, interpolates it for display and repaints the
 * graph from both copies. It also copies a chosen wave file into attach/K or attach/N under the
 * current working folder, keeping one result flag per type that the file box draws. Login goes
 * through an OAuth2Lib Manager built from app settings. buttonOpen_Click writes m_loaded and
 * m_shown together and the graph's Paint handler reads them; AttachWave writes m_flgK and m_flgN
 * and pictureBoxFile_Paint reads them. A successful login stores the ID and the AesEnCrypter
 * output of the password in LoginFile, which the constructor reads back into the two text boxes.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using OAuth2Lib;
using SipUploader.Util;

namespace SipUploader
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Both stay null until a file loads, so the graph paints nothing before then; a Load that
        /// throws leaves them as they were.
        /// </summary>
        private data.Project m_loaded;      //読み込んだデータ
        private data.Project m_shown;       //補間した表示用データ

        /// <summary>
        /// None until AttachWave runs for that type, then Attached, or Copy if any step of the copy
        /// threw.
        /// </summary>
        private DrawFile.EattachFile m_flgK = DrawFile.EattachFile.None;
        private DrawFile.EattachFile m_flgN = DrawFile.EattachFile.None;

        /// <summary>
        /// Read once, as the form is built; a missing UseCache gives false, and a value
        /// Convert.ToBoolean cannot parse makes the form's construction throw.
        /// </summary>
        private readonly Manager m_manager = new Manager
        {
            OAuthHost = ConfigurationManager.AppSettings["OAuthHost"],
            OAuthSvrUrl = ConfigurationManager.AppSettings["OAuthSvrUrl"],
            ClientId = ConfigurationManager.AppSettings["ClientId"],
            SecretId = ConfigurationManager.AppSettings["SecretId"],
            UseCache = Convert.ToBoolean(ConfigurationManager.AppSettings["UseCache"])
        };

        //ログインIDと暗号化したパスワードを覚えておくファイル
        private static readonly string LoginFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SipUploader", "login.txt");

        public MainForm()
        {
            InitializeComponent();
            if (File.Exists(LoginFile))
            {
                var lines = File.ReadAllLines(LoginFile);
                textBoxId.Text = lines[0];
                textBoxPw.Text = AesEnCrypter.AesDeCryptText(lines[1]);
            }
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // Load throws FormatException when the file has fewer than two lines or a row
                    // does not have five fields; the message box shows it and the earlier data
                    // stays on screen.
                    m_loaded = data.Project.Load(dlg.FileName);
                    m_shown = m_loaded.Interpolate();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "開く");
                    return;
                }
                pictureBoxGraph.Invalidate();
            }
        }

        private void pictureBoxGraph_Paint(object sender, PaintEventArgs e)
        {
            if (m_shown != null)
            {
                // The interpolated copy gives the curve and the loaded data goes along with it;
                // the graph test shows filled-in levels drawn as hollow points.
                new DrawGraph().Draw(e.Graphics, m_shown, pictureBoxGraph.Width, pictureBoxGraph.Height, m_loaded);
            }
        }

        private void pictureBoxGraph_SizeChanged(object sender, EventArgs e)
        {
            // Draw scales to the box's current size, and the box is anchored on all sides, so
            // every resize needs a repaint.
            pictureBoxGraph.Invalidate();
        }

        private void buttonWaveK_Click(object sender, EventArgs e)
        {
            chooseWave("K");
        }

        private void buttonWaveN_Click(object sender, EventArgs e)
        {
            chooseWave("N");
        }

        private void chooseWave(string type)
        {
            using (var dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    AttachWave(type, dlg.FileName);
                }
            }
        }

        //波形ファイルを attach/K か attach/N にコピーする (type は "K" か "N")。前のファイルは消す
        internal DrawFile.EattachFile AttachWave(string type, string path)
        {
            var flg = DrawFile.EattachFile.Attached;
            try
            {
                var dir = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "attach", type));
                foreach (var fi in dir.GetFiles())
                {
                    fi.SafeRemoveFile();
                }
                // Old files are deleted first, so a new file with an old one's name does not clash
                // with File.Copy, which does not overwrite; if the copy then fails, the old file
                // is already gone and the flag is Copy.
                File.Copy(path, Path.Combine(dir.FullName, Path.GetFileName(path)));
            }
            catch (Exception)
            {
                flg = DrawFile.EattachFile.Copy;
            }
            // Any type other than "K" sets the N flag.
            if (type == "K")
            {
                m_flgK = flg;
            }
            else
            {
                m_flgN = flg;
            }
            pictureBoxFile.Invalidate();
            return flg;
        }

        private void pictureBoxFile_Paint(object sender, PaintEventArgs e)
        {
            new DrawFile().Draw(e.Graphics, m_flgK, m_flgN);
        }

        private async void buttonLogin_Click(object sender, EventArgs e)
        {
            // Disabled across the await so a second click cannot start another login; finally
            // turns it back on for every outcome.
            buttonLogin.Enabled = false;
            try
            {
                var (stat, _) = await m_manager.GetAccessToken(textBoxId.Text, textBoxPw.Text);
                if (stat == Manager.AuthResultStat.Ok)
                {
                    labelStatus.Text = "ログインしました";
                    Directory.CreateDirectory(Path.GetDirectoryName(LoginFile));
                    // If this write throws after a good login, the catch replaces the success text
                    // with the exception message.
                    File.WriteAllLines(LoginFile, new[] { textBoxId.Text, AesEnCrypter.AesEnCryptText(textBoxPw.Text) });
                }
                else
                {
                    labelStatus.Text = m_manager.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                labelStatus.Text = ex.Message;
            }
            finally
            {
                buttonLogin.Enabled = true;
            }
        }
    }
}
