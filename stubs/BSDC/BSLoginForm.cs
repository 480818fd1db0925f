// Stand-in for the host's tax-data export login (BSDC.BSLoginForm): a plain form, shown modally.
using System.Windows.Forms;

namespace BSDC
{
    public class BSLoginForm : Form
    {
        public BSLoginForm()
        {
            Text = "报税资料导出";
            StartPosition = FormStartPosition.CenterScreen;
            Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
