/*
 * Edits one Onedimension step, held in tool, through the form's controls. On load, the form copies
 * the first search region's line endpoints into the step's point fields, then calls GetImage and
 * LoadFrom with loading raised, so control events fired meanwhile change nothing. After that, each
 * control's change event writes its value into the step and previews through ShowContour, once
 * tool is set. The four point boxes go through Link, which takes either a number or a link name.
 * Run executes the step, and OK calls DataUp before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HalconDotNet;
using ViewWindow.Model;
using VisionControls.Component;
using VisionCore;

namespace ZenviNo
{
    /// <summary>
    /// 一维测量设置: the settings form of one Onedimension step. The host creates it before the step,
    /// sets tool and shows it; each control writes its value back into the step and previews.
    /// </summary>
    public partial class UI_Onedimension : Form
    {
        /// <summary>
        /// Each constructor overwrites it, so it refers to the most recently created form.
        /// </summary>
        public static UI_Onedimension Instance;

        //搜索区域
        public List<ROI> regions = new List<ROI>();
        public Onedimension tool;

        /// <summary>
        /// Indexed by cComboBox1's SelectedIndex, in the order of its items: index 1, 黑到白, gives
        /// "positive".
        /// </summary>
        private static readonly string[] polarities = { "all", "positive", "negative" };
        /// <summary>
        /// Indexed by cComboBox2's SelectedIndex, in the order of its items: index 2, 最后一条边缘, gives
        /// "last".
        /// </summary>
        private static readonly string[] edgeSelects = { "all", "first", "last" };
        // Set while the form fills its own controls, so their change events write nothing back.
        private bool loading;

        public UI_Onedimension()
        {
            InitializeComponent();
            Instance = this;
        }

        /// <summary>
        /// False until the host assigns tool, and while Load fills the controls.
        /// </summary>
        private bool Ready => tool != null && !loading;

        private void UI_Onedimension_Load(object sender, EventArgs e)
        {
            loading = true;
            try
            {
                // GetImage and ShowContour redraw the line from the point fields, so they take it first.
                regions = tool.L_regions;
                // Elements 0 to 3 go in order to start row, start column, end row and end column.
                // An empty region list throws here, and the catch below then skips GetImage and
                // LoadFrom.
                HTuple line = regions[0].getModelData();
                tool.pointx = line[0];
                tool.pointy = line[1];
                tool.zpointx = line[2];
                tool.zpointy = line[3];
                tool.GetImage();
                tool.LoadFrom();
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
            loading = false;
        }

        private void Preview()
        {
            try
            {
                tool.ShowContour(showROI: true);
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }

        // A number sets the point itself; anything else is the link name of an earlier step's output.
        private void Link(LinkControls box, ref double point, ref string link)
        {
            // For example, "150.5" sets the point to 150.5 and clears its link. Empty text fails
            // to parse and stores an empty link name, not null as the pose box does.
            if (double.TryParse(box.Text, out double value))
            {
                point = value;
                link = null;
                tool.Overpoint();
            }
            else
            {
                link = box.Text;
                box.ControlType = EControlType.RadioButton;
                tool.GetImage();
            }
        }

        private void linkControls1_TextChanged(object sender, EventArgs e)
        {
            if (!Ready) return;
            tool.Linkstring = linkControls1.Text;
            tool.GetImage();
        }

        /// <summary>
        /// ref passes the step's own fields, so Link writes straight into the chosen point and link
        /// name.
        /// </summary>
        private void linkControls2_TextChanged(object sender, EventArgs e) { if (Ready) Link(linkControls2, ref tool.pointx, ref tool.Linkstring0); }
        private void linkControls3_TextChanged(object sender, EventArgs e) { if (Ready) Link(linkControls3, ref tool.pointy, ref tool.Linkstring1); }
        private void linkControls4_TextChanged(object sender, EventArgs e) { if (Ready) Link(linkControls4, ref tool.zpointx, ref tool.Linkstring2); }
        private void linkControls5_TextChanged(object sender, EventArgs e) { if (Ready) Link(linkControls5, ref tool.zpointy, ref tool.Linkstring3); }

        private void linkControls6_TextChanged(object sender, EventArgs e)
        {
            if (!Ready) return;
            // An emptied box drops the pose link.
            tool.Linkstring4 = linkControls6.Text == "" ? null : linkControls6.Text;
            tool.GetImage();
        }

        private void cNumericUpDown1_ValueChanged(object sender, EventArgs e) { if (Ready) { tool.RoiWidthLen2 = cNumericUpDown1.Value; Preview(); } }
        private void cNumericUpDown2_ValueChanged(object sender, EventArgs e) { if (Ready) { tool.AmplitudeThreshold = cNumericUpDown2.Value; Preview(); } }
        private void cNumericUpDown3_ValueChanged(object sender, EventArgs e) { if (Ready) { tool.Sigma = cNumericUpDown3.Value; Preview(); } }
        private void cNumericUpDown4_ValueChanged(object sender, EventArgs e) { if (Ready) { tool.angeleChange = cNumericUpDown4.Value; Preview(); } }
        private void cComboBox1_SelectedIndexChanged(object sender, EventArgs e) { if (Ready) { tool.polarity = polarities[cComboBox1.SelectedIndex]; Preview(); } }
        private void cComboBox2_SelectedIndexChanged(object sender, EventArgs e) { if (Ready) { tool.edgeSelect = edgeSelects[cComboBox2.SelectedIndex]; Preview(); } }
        private void cCheckBox1_CheckedChanged(object sender, EventArgs e) { if (Ready) { tool.CheckResult = cCheckBox1.Checked; Preview(); } }
        private void cCheckBox4_CheckedChanged(object sender, EventArgs e) { if (Ready) { tool.bPhi = cCheckBox4.Checked; Preview(); } }

        private void btn_Run_Click(object sender, EventArgs e) => tool.ExeModule();

        private void dgv_matchResult_CellClick(object sender, DataGridViewCellEventArgs e) => tool.ClickResultDgv(e);

        /// <summary>
        /// Run executes the step without calling DataUp. Closing the form any other way than this
        /// button also skips DataUp.
        /// </summary>
        private void btn_Ok_Click(object sender, EventArgs e)
        {
            tool.DataUp();
            Close();
        }
    }
}
