using System.Windows.Forms;
using VisionControls.Component;

namespace ZenviNo
{
    partial class UI_Onedimension
    {
        internal ViewWindow.HWindow_Final hWindow_Final1;
        internal LinkControls linkControls1, linkControls2, linkControls3, linkControls4, linkControls5, linkControls6;
        internal cNumericUpDown cNumericUpDown1, cNumericUpDown2, cNumericUpDown3, cNumericUpDown4;
        internal cComboBox cComboBox1, cComboBox2;
        internal cCheckBox cCheckBox1, cCheckBox4;
        internal Button btn_Run, btn_Ok;
        internal DataGridView dgv_matchResult;
        private int rowTop = 10;

        private T AddRow<T>(string label, T control) where T : Control
        {
            Controls.Add(new Label { Text = label, Left = 620, Top = rowTop + 3, Width = 90 });
            control.SetBounds(715, rowTop, 170, 24);
            Controls.Add(control);
            rowTop += 30;
            return control;
        }

        private cNumericUpDown Number(decimal minimum, decimal maximum, int decimals) =>
            new cNumericUpDown { Minimum = minimum, Maximum = maximum, DecimalPlaces = decimals };

        private void InitializeComponent()
        {
            SuspendLayout();
            hWindow_Final1 = new ViewWindow.HWindow_Final { Left = 10, Top = 10, Width = 600, Height = 600 };
            Controls.Add(hWindow_Final1);
            linkControls1 = AddRow("图像", new LinkControls());
            linkControls2 = AddRow("起点行", new LinkControls());
            linkControls3 = AddRow("起点列", new LinkControls());
            linkControls4 = AddRow("终点行", new LinkControls());
            linkControls5 = AddRow("终点列", new LinkControls());
            linkControls6 = AddRow("位置跟随", new LinkControls());
            cNumericUpDown1 = AddRow("卡尺半宽", Number(1, 10000, 1));
            cNumericUpDown2 = AddRow("边缘阈值", Number(1, 255, 1));
            cNumericUpDown3 = AddRow("平滑系数", Number(0.4m, 100, 1));
            cNumericUpDown4 = AddRow("角度变化", Number(-360, 360, 3));
            cComboBox1 = AddRow("边缘极性", new cComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cComboBox1.Items.AddRange(new object[] { "双向", "黑到白", "白到黑" });
            cComboBox2 = AddRow("边缘选择", new cComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cComboBox2.Items.AddRange(new object[] { "全部边缘", "第一条边缘", "最后一条边缘" });
            cCheckBox1 = AddRow("", new cCheckBox { Text = "显示轮廓" });
            cCheckBox4 = AddRow("", new cCheckBox { Text = "卡尺旋转" });
            btn_Run = AddRow("", new Button { Text = "运行" });
            btn_Ok = AddRow("", new Button { Text = "确定" });
            dgv_matchResult = new DataGridView { Left = 620, Top = rowTop, Width = 365, Height = 600 - rowTop, AllowUserToAddRows = false, ReadOnly = true, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            foreach (string header in new[] { "序号", "行", "列", "振幅", "距离" })
                dgv_matchResult.Columns.Add(header, header);
            Controls.Add(dgv_matchResult);

            linkControls1.TextChanged += linkControls1_TextChanged;
            linkControls2.TextChanged += linkControls2_TextChanged;
            linkControls3.TextChanged += linkControls3_TextChanged;
            linkControls4.TextChanged += linkControls4_TextChanged;
            linkControls5.TextChanged += linkControls5_TextChanged;
            linkControls6.TextChanged += linkControls6_TextChanged;
            cNumericUpDown1.ValueChanged += cNumericUpDown1_ValueChanged;
            cNumericUpDown2.ValueChanged += cNumericUpDown2_ValueChanged;
            cNumericUpDown3.ValueChanged += cNumericUpDown3_ValueChanged;
            cNumericUpDown4.ValueChanged += cNumericUpDown4_ValueChanged;
            cComboBox1.SelectedIndexChanged += cComboBox1_SelectedIndexChanged;
            cComboBox2.SelectedIndexChanged += cComboBox2_SelectedIndexChanged;
            cCheckBox1.CheckedChanged += cCheckBox1_CheckedChanged;
            cCheckBox4.CheckedChanged += cCheckBox4_CheckedChanged;
            btn_Run.Click += btn_Run_Click;
            btn_Ok.Click += btn_Ok_Click;
            dgv_matchResult.CellClick += dgv_matchResult_CellClick;

            ClientSize = new System.Drawing.Size(995, 620);
            Text = "一维测量";
            Load += UI_Onedimension_Load;
            ResumeLayout(false);
        }
    }
}
