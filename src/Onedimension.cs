/*
 * Measures edges along a line with a HALCON one-dimensional caliper: it reads an image, optional
 * point values and an optional pose from other steps of the same job, builds a measure rectangle
 * whose long axis runs along the drawn line, and reports the edges found. GetImage pulls the
 * linked inputs and redraws the line ROI, LoadFrom and DataUp move state between the object and
 * the settings form, ShowContour previews a measurement, and ExeModule runs it, orders the edges,
 * fills the result grid and publishes outputs and CommonResult records. When a pose is linked, the
 * drawn line is held relative to templatePose and mapped through a rigid transform onto the
 * current pose point1 before measuring. Display goes through the shared UI_Onedimension.Instance
 * form, which most methods use without a null check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Kintai.VisionandPlc;
using System.ComponentModel;
using HalconDotNet;

using VisionCore.Component;
using VisionCore;

using ViewWindow.Model;
using VisionControls.Component;
using ResultModel;

namespace ZenviNo
{
    /// <summary>
    /// Tool parameters are plain fields and are serialized; HALCON objects, result lists and cached
    /// link objects are NonSerialized, so after binary deserialization they are null and some are
    /// recreated before use (hXLDCont, commonResult, ResultsList, and arrow through its
    /// null-conditional Dispose).
    /// </summary>
    [Serializable]
    [Category("模块列表")]
    [DisplayName("一维测量")]
    public class Onedimension : ToolBase
    {
        #region 参数设置
        /// <summary>
        /// Job that owns this tool. GetImage fills it lazily through GetJoeName and then uses it to
        /// look up linked outputs; ExeModule stores results in its ResultsDic.
        /// </summary>
        [NonSerialized()]
        private Cthread unitCell;//Object

        /// <summary>
        /// Image read from the Linkstring link. Every measurement and display uses it, and
        /// ExeModule stops when it is null.
        /// </summary>
        [NonSerialized()]
        private HImage Image;
        [NonSerialized()]
        private CommonResult commonResult = new CommonResult();//通用结果
        /// <summary>
        /// ExeModule stores this same list object in unitCell.ResultsDic under the module name, so
        /// entries added during a run are visible there without reassigning.
        /// </summary>
        [NonSerialized()]
        private List<CommonResult> ResultsList = new List<CommonResult>();//通用结果集合
        //链接名
        internal string Linkstring = null;
        /// <summary>
        /// Linkstring gives the image, Linkstring0 to Linkstring3 give pointx, pointy, zpointx and
        /// zpointy, and Linkstring4 gives a pose list or a single pose. A null name means not
        /// linked, and the matching point field keeps its stored value.
        /// </summary>
        internal string Linkstring0 = null;
        internal string Linkstring1 = null;
        internal string Linkstring2 = null;
        internal string Linkstring3 = null;
        internal string Linkstring4 = null;

        #region 控制参数

        //卡尺旋转角度
        internal bool bPhi = false;
        /// <summary>
        /// Poses read from the Linkstring4 link. A non-empty list makes LoadFrom, DataUp and
        /// ExeModule treat the drawn line as relative to templatePose and map it onto point1.
        /// </summary>
        internal List<XYU> L_result0 = new List<XYU>();
        /// <summary>
        /// Holds the linked value when it is a single XYU rather than a list.
        /// </summary>
        internal XYU L_result1 = new XYU();

        /// <summary>
        /// Current pose: a copy of the X, Y and U of the first linked pose, used as the target of
        /// the rigid transform.
        /// </summary>
        internal XYU point1 = new XYU();


        #endregion
        #region 运行参数


        //运行结果
        [NonSerialized()]
        private object sender = new object();
        /// <summary>
        /// Last raw objects returned by the link lookups; sender1 is written by both the
        /// Linkstring0 and the Linkstring4 lookups.
        /// </summary>
        [NonSerialized()]
        private object sender0 = new object();
        [NonSerialized()]
        private object sender1 = new object();
        [NonSerialized()]
        private object sender2 = new object();
        [NonSerialized()]
        private object sender3 = new object();
        [NonSerialized()]
        private object sender4 = new object();
        /// <summary>
        /// Line endpoints in the order Overpoint passes them to genLine: pointx and pointy are the
        /// start, zpointx and zpointy the end. Each is read from its link or, when unlinked, shown
        /// in its link control.
        /// </summary>
        internal double pointx = 0;
        internal double pointy = 0;

        internal double zpointx = 0;
        internal double zpointy = 0;


        /// <summary>
        /// Subtracted from toolA while the bPhi placement is built and added back right after;
        /// shown in cNumericUpDown4.
        /// </summary>
        internal double angeleChange = 0;
        #endregion

        #region 卡尺

        /// <summary>
        /// Direction arrow for the bPhi placement; disposed and rebuilt each time the rectangle is
        /// placed.
        /// </summary>
        [NonSerialized()]
        HObject arrow = new HObject();
        //测量边缘振幅值
        internal double AmplitudeThreshold = 12;
        //测量卡尺的宽度长度1
        internal double RoiWidthLen2 = 40;
        //边缘提取平滑度
        internal double Sigma = 1;
        //边缘极性
        internal string polarity = "all";
        //边缘控制方式
        internal string edgeSelect = "all";
        #endregion

        //期望线坐标
        internal List<HTuple> newExpectLineStartRow = new List<HTuple>();
        /// <summary>
        /// The expected line after any pose transform, kept as four parallel lists. The measurement
        /// code reads only entry 0.
        /// </summary>
        internal List<HTuple> newExpectLineStartCol = new List<HTuple>();

        internal List<HTuple> newExpectLineEndRow = new List<HTuple>();
        internal List<HTuple> newExpectLineEndCol = new List<HTuple>();


        /// <summary>
        /// Reference pose the drawn line is defined against. The constructor seeds one zero pose;
        /// LoadFrom and DataUp replace it with point1 once linked poses exist.
        /// </summary>
        internal List<XYU> templatePose = new List<XYU>();
        /// <summary>
        /// Line ROI from the view window. getModelData()[0..3] are read as start row, start column,
        /// end row, end column, and entry 0 must exist before LoadFrom, ShowContour or ExeModule
        /// run.
        /// </summary>
        internal List<ROI> L_regions = new List<ROI>(); //搜索区域

        /// <summary>
        /// Cross contour reused for every edge mark and regenerated for each edge.
        /// </summary>
        [NonSerialized()]
        HXLDCont hXLDCont = new HXLDCont();
        #endregion
        //重采样插值方式
        internal string interpolation = "nearest_neighbor";

        //排序方式

        SortMode sortMode = SortMode.Distance;

        //显示轮廓
        internal bool CheckResult = true;

        /// <summary>
        /// Links the image output of the job selected in the tool tree, then seeds a default line
        /// ROI and a zero reference pose.
        /// </summary>
        public Onedimension()
        {
            // Requires a node to be selected in the job tree, since SelectedNode is read directly.
            Linkstring = Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).GetoneImage();
            UI_Onedimension.Instance.linkControls1.Text = Linkstring;
            // Run before the size check so Image is known; with the form visible this can also
            // rebuild L_regions through Overpoint.
            this.GetImage();
            if (this.Image != null)
            {
                HTuple width, height;
                this.Image.GetImageSize(out width, out height);
                //布控区域

                UI_Onedimension.Instance.hWindow_Final1.viewWindow.genLine(width / 20, height / 20, width / 20, height / 2, ref L_regions);
            }
            else
            {
                UI_Onedimension.Instance.hWindow_Final1.viewWindow.genLine(100, 100, 100, 200, ref L_regions);
            }
            // The form holds the same list object as this tool.
            UI_Onedimension.Instance.regions = L_regions;
            XYU xyu = new XYU();
            // Zero pose as reference: until LoadFrom or DataUp replace it, a linked pose moves the
            // line by the whole offset of point1 from the origin.
            templatePose.Clear();
            xyu.Point.X = 0;
            xyu.Point.Y = 0;
            templatePose.Add(xyu);

        }

        //加载Halcon算子设置参数
        internal void LoadFrom()
        {
            // Copies the stored settings into the form and rebuilds the line ROI. Each linked
            // point control shows its link name and switches to radio-button mode.
            UI_Onedimension.Instance.cCheckBox4.Checked = bPhi;
            UI_Onedimension.Instance.cCheckBox1.Checked = CheckResult;
            UI_Onedimension.Instance.cNumericUpDown4.Value = this.angeleChange;
            if (Linkstring0 != null)
            {
                UI_Onedimension.Instance.linkControls2.Text = Linkstring0;
                UI_Onedimension.Instance.linkControls2.ControlType = EControlType.RadioButton; 
            }
            if (Linkstring1 != null)
            {
                UI_Onedimension.Instance.linkControls3.Text = Linkstring1;
                UI_Onedimension.Instance.linkControls3.ControlType = EControlType.RadioButton;
            }
            if (Linkstring2 != null)
            {
                UI_Onedimension.Instance.linkControls4.Text = Linkstring2;
                UI_Onedimension.Instance.linkControls4.ControlType = EControlType.RadioButton;
            }
            if (Linkstring3 != null)
            {
                UI_Onedimension.Instance.linkControls5.Text = Linkstring3;
                UI_Onedimension.Instance.linkControls5.ControlType = EControlType.RadioButton;
            }

            // With linked poses the stored line is relative to templatePose. VectorAngleToRigid
            // maps that pose onto point1 and both endpoints move with it. Example: templatePose
            // (0, 0, 0) and point1 (10, 20, 0) move the start (100, 100) to (110, 120).
            if (L_result0.Count != 0)
            {
                //期望线 x,y,角度
                newExpectLineStartRow.Clear();
                newExpectLineStartCol.Clear();
                newExpectLineEndRow.Clear();
                newExpectLineEndCol.Clear();
                HHomMat2D hom2d = new HHomMat2D();
                hom2d.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, point1.Point.X, point1.Point.Y, point1.U);

                hom2d.AffineTransPixel(L_regions[0].getModelData()[0], L_regions[0].getModelData()[1], out HTuple point2d1X, out HTuple point2d1Y);
                hom2d.AffineTransPixel(L_regions[0].getModelData()[2], L_regions[0].getModelData()[3], out HTuple point2d2X, out HTuple point2d2Y);
                newExpectLineStartRow.Add(point2d1X);
                newExpectLineStartCol.Add(point2d1Y);
                newExpectLineEndRow.Add(point2d2X);
                newExpectLineEndCol.Add(point2d2Y);
            }
            else
            {
                // Without linked poses the drawn endpoints are used unchanged.
                newExpectLineStartRow.Clear();
                newExpectLineStartCol.Clear();
                newExpectLineEndRow.Clear();
                newExpectLineEndCol.Clear();
                newExpectLineStartRow.Add(L_regions[0].getModelData()[0]);
                newExpectLineStartCol.Add(L_regions[0].getModelData()[1]);
                newExpectLineEndRow.Add(L_regions[0].getModelData()[2]);
                newExpectLineEndCol.Add(L_regions[0].getModelData()[3]);
            }

            if (this.Image != null)
            {

                // Clears earlier overlays before the image and the rebuilt ROI are drawn.
                UI_Onedimension.Instance.hWindow_Final1.ClearWindow();
                UI_Onedimension.Instance.hWindow_Final1.HobjectToHimage(this.Image);
                // Both branches rebuild the ROI from the expected line; the else branch clears the
                // old ROI first so the possibly transformed line replaces it.
                if (L_regions.Count == 0)
                {
                    UI_Onedimension.Instance.hWindow_Final1.viewWindow.genLine(newExpectLineStartRow[0], newExpectLineStartCol[0], newExpectLineEndRow[0], newExpectLineEndCol[0], ref L_regions);
                    UI_Onedimension.Instance.regions = L_regions;
                }
                else
                {
                    L_regions.Clear();
                    UI_Onedimension.Instance.hWindow_Final1.viewWindow.genLine(newExpectLineStartRow[0], newExpectLineStartCol[0], newExpectLineEndRow[0], newExpectLineEndCol[0], ref L_regions);
                    UI_Onedimension.Instance.regions = L_regions;
                }
                // trans false makes ShowContour reuse the expected line built above instead of
                // transforming it again.
                this.ShowContour(showROI: false, trans: false);
                // Done after the ROI was redrawn at the transformed position, so point1 becomes
                // the new reference. The next transform then starts from point1 rather than moving
                // the already moved line a second time.
                if (L_result0.Count != 0)
                {
                    templatePose.Clear();
                    XYU xyu = new XYU();
                    xyu.Point.X = point1.Point.X;
                    xyu.Point.Y = point1.Point.Y;
                    xyu.U = point1.U;
                    templatePose.Add(xyu);
                }
                // RoiWidthLen2, AmplitudeThreshold and Sigma are only pushed to the form when an
                // image is present.
                UI_Onedimension.Instance.cNumericUpDown1.Value = this.RoiWidthLen2;
                UI_Onedimension.Instance.cNumericUpDown2.Value = this.AmplitudeThreshold;
                UI_Onedimension.Instance.cNumericUpDown3.Value = this.Sigma;

                // Maps the polarity string to a combo index; any other string leaves the selection
                // as it was.
                switch (polarity)
                {
                    case "all":
                        //0  双向
                        UI_Onedimension.Instance.cComboBox1.SelectedIndex = 0;
                        break;
                    case "positive":
                        //1 黑到白
                        UI_Onedimension.Instance.cComboBox1.SelectedIndex = 1;
                        break;
                    case "negative":
                        //2 白到黑
                        UI_Onedimension.Instance.cComboBox1.SelectedIndex = 2;
                        break;
                }
                // Same mapping for the edge selection; an unknown string leaves the combo
                // unchanged.
                switch (edgeSelect)
                {
                    case "all":
                        //全部边缘
                        UI_Onedimension.Instance.cComboBox2.SelectedIndex = 0;
                        break;
                    case "first":
                        //第一条边缘
                        UI_Onedimension.Instance.cComboBox2.SelectedIndex = 1;
                        break;
                    case "last":
                        //最后一条边缘
                        UI_Onedimension.Instance.cComboBox2.SelectedIndex = 2;
                        break;
                }


            }


        }

        /// <summary>
        /// Makes point1 the reference pose, so the line now in L_regions is taken as drawn at that
        /// pose. Does nothing without linked poses.
        /// </summary>
        internal void DataUp()
        {
            if (L_result0.Count != 0)
            {
                templatePose.Clear();
                XYU xyu = new XYU();
                xyu.Point.X = point1.Point.X;
                xyu.Point.Y = point1.Point.Y;
                xyu.U = point1.U;
                templatePose.Add(xyu);
            }
        }


        /// <summary>
        /// 初测点变化
        /// </summary>
        internal void Overpoint()
        {
            // Hides the current ROI, then replaces L_regions with a line from (pointx, pointy) to
            // (zpointx, zpointy) and gives the form the same list.
            UI_Onedimension.Instance.hWindow_Final1.viewWindow.notDisplayRoi();
            this.L_regions.Clear();//清除原始坐标
            UI_Onedimension.Instance.hWindow_Final1.viewWindow.genLine(pointx, pointy, zpointx, zpointy, ref L_regions);
            UI_Onedimension.Instance.regions = L_regions;
        }
        /// <summary>
        /// 获取链接对象
        /// </summary>
        public void GetImage()
        {
            // Resolves each set link through unitCell.GeOutPutParamByName with the data type of
            // the matching form control, then casts the result. A failed lookup or cast jumps to
            // the outer catch, so links later in the order are not read on that call.
            try
            {
                if (unitCell == null)
                {
                    // Looked up once and cached; because the field is NonSerialized it is looked
                    // up again after loading.
                    unitCell = GetJoeName();
                }
                if (Linkstring != null)
                {
                    DataType link = UI_Onedimension.Instance.linkControls1.DataType;
                    sender = unitCell.GeOutPutParamByName(Linkstring, link);
                    // A null result leaves Image null; any other non-image object throws here and
                    // reaches the outer catch.
                    Image = (HImage)sender;
                }
                if (Linkstring0 != null)
                {
                    DataType link0 = UI_Onedimension.Instance.linkControls2.DataType;

                    sender1 = unitCell.GeOutPutParamByName(Linkstring0, link0);
                    // Unboxing needs the linked value to be a double; a boxed int or any other
                    // type throws.
                    pointx = (double)sender1;
                }
                else
                    UI_Onedimension.Instance.linkControls2.Text = pointx.ToString();

                if (Linkstring1 != null)
                {
                    DataType link1 = UI_Onedimension.Instance.linkControls3.DataType;

                    sender2 = unitCell.GeOutPutParamByName(Linkstring1, link1);
                    pointy = (double)sender2;
                }
                else
                    UI_Onedimension.Instance.linkControls3.Text = pointy.ToString();

                if (Linkstring2 != null)
                {
                    DataType link2 = UI_Onedimension.Instance.linkControls4.DataType;

                    sender3 = unitCell.GeOutPutParamByName(Linkstring2, link2);
                    zpointx = (double)sender3;
                }
                else
                    UI_Onedimension.Instance.linkControls4.Text = zpointx.ToString();

                if (Linkstring3 != null)
                {
                    DataType link3 = UI_Onedimension.Instance.linkControls5.DataType;

                    sender4 = unitCell.GeOutPutParamByName(Linkstring3, link3);
                    zpointy = (double)sender4;
                }
                else
                {
                    UI_Onedimension.Instance.linkControls5.Text = zpointy.ToString();
                }
                if (Linkstring4 != null)
                {
                    DataType link4 = UI_Onedimension.Instance.linkControls6.DataType;

                    // Shares sender1 with the Linkstring0 lookup above.
                    sender1 = unitCell.GeOutPutParamByName(Linkstring4, link4);
                    // A null means the linked step no longer provides the output. The link and its
                    // poses are then dropped, so later runs fall back to the raw drawn line.
                    if (sender1 == null)
                    {
                        UI_Out.M_instance.Output("链接模块不存在", Color.Red);
                        Linkstring4 = null;
                        L_result0 = new List<XYU>();
                        UI_Onedimension.Instance.linkControls6.Text = "";
                    }
                    else
                    {
                        // A fresh list, not a clear: the cast below assigns the linked list object
                        // itself, so clearing would empty the earlier step's own output.
                        L_result0 = new List<XYU>();
                        try
                        {
                            // If the object is not a List<XYU> the cast throws and the catch
                            // treats it as one XYU; L_result0 is then still the fresh empty list
                            // and receives that single pose.
                            L_result0 = (List<XYU>)sender1;
                            // An empty linked list leaves point1 at its previous value.
                            if (L_result0.Count > 0)
                            {
                                point1.Point.X = L_result0[0].Point.X;
                                point1.Point.Y = L_result0[0].Point.Y;
                                point1.U = L_result0[0].U;

                            }
                        }
                        catch
                        {
                            // A value that is neither a list nor an XYU throws again and reaches
                            // the outer catch.
                            L_result1 = (XYU)(sender1);
                            L_result0.Add(L_result1);
                            point1.Point.X = L_result1.Point.X;
                            point1.Point.Y = L_result1.Point.Y;
                            point1.U = L_result1.U;
                            //本文链接到的是空间位置不是点

                        }
                    }
                }

                if (Image != null)
                {
                    // With the form open, the image is shown only when this tool's job is the
                    // selected one, but the ROI is rebuilt from the point fields through Overpoint
                    // either way.
                    if (UI_Onedimension.Instance.Visible)
                    {
                        if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)
                        {
                            UI_Onedimension.Instance.hWindow_Final1.HobjectToHimage(this.Image);
                        }
                        Overpoint();
                    }
                }



            }
            catch
            {
                UI_Out.M_instance.Output("获取对象失败", Color.Red);
            }
        }
        /// <summary>
        /// 显示轮廓
        /// </summary>
        internal void ShowContour(bool showROI, bool trans = true)
        {
            // Previews the measurement on the form: picks the expected line, turns it into a
            // measure rectangle, runs MeasurePos and marks each edge. With trans false and a pose
            // link, the expected line already in the lists is kept.
            HTuple rowEdge, colEdge, amplitude, distance;
            //计算wh需要的新变量
            double midRow, midCol, deltaRow, deltaCol, phi, lengthWH, lengthR;
            HTuple width, height;
            HMeasure measureHandle;

            // With a pose link the inputs are read again first so point1 is current.
            if (Linkstring4 != null)
            {
                this.GetImage();
                if (trans)
                {
                    newExpectLineStartRow.Clear();
                    newExpectLineStartCol.Clear();
                    newExpectLineEndRow.Clear();
                    newExpectLineEndCol.Clear();
                    HHomMat2D hom2d = new HHomMat2D();
                    hom2d.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, point1.Point.X, point1.Point.Y, point1.U);
                    hom2d.AffineTransPixel(L_regions[0].getModelData()[0], L_regions[0].getModelData()[1], out HTuple point2d1X, out HTuple point2d1Y);
                    hom2d.AffineTransPixel(L_regions[0].getModelData()[2], L_regions[0].getModelData()[3], out HTuple point2d2X, out HTuple point2d2Y);
                    newExpectLineStartRow.Add(point2d1X);
                    newExpectLineStartCol.Add(point2d1Y);
                    newExpectLineEndRow.Add(point2d2X);
                    newExpectLineEndCol.Add(point2d2Y);
                }
            }
            else
            {
                newExpectLineStartRow.Clear();
                newExpectLineStartCol.Clear();
                newExpectLineEndRow.Clear();
                newExpectLineEndCol.Clear();
                newExpectLineStartRow.Add(L_regions[0].getModelData()[0]);
                newExpectLineStartCol.Add(L_regions[0].getModelData()[1]);
                newExpectLineEndRow.Add(L_regions[0].getModelData()[2]);
                newExpectLineEndCol.Add(L_regions[0].getModelData()[3]);
            }
            //转换需要的参数---卡尺宽度  角度 中点
            midRow = 0.5 * (newExpectLineStartRow[0] + newExpectLineEndRow[0]);
            midCol = 0.5 * (newExpectLineStartCol[0] + newExpectLineEndCol[0]);
            deltaRow = newExpectLineStartRow[0] - newExpectLineEndRow[0];
            deltaCol = newExpectLineEndCol[0] - newExpectLineStartCol[0];
            phi = Math.Atan2(deltaRow, deltaCol);
            lengthWH = 0.5 * Math.Sqrt(deltaRow * deltaRow + deltaCol * deltaCol);
            // RoiWidthLen2 is the half width across the line, passed as the second half length of
            // the rectangle.
            lengthR = RoiWidthLen2;

            HOperatorSet.GetImageSize(Image, out width, out height);

            if (this.Image != null)
            {
                // Overpoint here rebuilds L_regions from the point fields after the expected line
                // was read.
                if (UI_Onedimension.Instance.Visible)
                {
                    UI_Onedimension.Instance.hWindow_Final1.HobjectToHimage(this.Image);
                    this.Overpoint();
                }
            }
            measureHandle = new HMeasure();
            // bPhi places the rectangle from the tool pose instead of the line: toolX and toolY
            // are divided by Scalepix and offset by half the image size, so a zero position lands
            // at the image centre. Example: toolX 5, Scalepix 0.05 and width 640 give column 420.
            // Only lengthWH still comes from the line.
            if (!this.bPhi)
                measureHandle.GenMeasureRectangle2(midRow, midCol, phi, lengthWH, lengthR, width, height, interpolation);
            else
            {
                // toolA is lowered by angeleChange for this block and restored at its end.
                toolA -= this.angeleChange;
                //X
                var cenX = toolX / this.Scalepix + width.D / 2;
                //Y
                var cenY = toolY / this.Scalepix + height.D / 2;
                measureHandle.GenMeasureRectangle2(cenY, cenX, toolPhi, lengthWH, lengthR, width, height, interpolation);
                HRegion hRegion = new HRegion();
                hRegion.GenRectangle2(cenY, cenX, toolPhi, lengthWH, lengthR);
                // The arrow ends half of lengthWH from the centre along toolPhi; the row term is
                // subtracted because rows grow downward. Example: toolPhi 0 and lengthWH 100 put
                // the end 50 columns right of the centre.
                double arrowEndRow = cenY - lengthWH / 2 * Math.Sin(toolPhi);
                double arrowEndCol = cenX + lengthWH / 2 * Math.Cos(toolPhi);
                // Previous arrow is released before a new one is generated.
                arrow?.Dispose(); arrow = new HObject();
                //显示箭头
                HOperatorSet.GenEmptyObj(out arrow);
                gen_arrow_contour_xld(out arrow, cenY, cenX, arrowEndRow, arrowEndCol, 50, 125);
                if (UI_Onedimension.Instance.Visible)
                {
                    UI_Onedimension.Instance.hWindow_Final1.DispObj(hRegion, "blue");
                    UI_Onedimension.Instance.hWindow_Final1.DispObj(arrow, "green");
                }

                toolA += this.angeleChange;
            }

            // Edges are searched along the rectangle's long axis; with edgeSelect "first" or
            // "last" at most one edge is returned. distance holds the gaps between consecutive
            // edges, one fewer than the edges.
            Image.MeasurePos(measureHandle, Sigma, AmplitudeThreshold, polarity, edgeSelect, out rowEdge, out colEdge, out amplitude, out distance);



            // Frees the measure handle once the edges are read.
            measureHandle.ClearHandle();
            // NonSerialized, so null after deserialization.
            if (hXLDCont == null) hXLDCont = new HXLDCont();
            if (CheckResult)
            {
                // One blue cross of size 50 per edge, in the order MeasurePos returned them.
                for (int i = 0; i < rowEdge.Length; i++)
                {
                    hXLDCont.GenCrossContourXld(rowEdge[i].D, colEdge[i].D, 50, 0);

                    UI_Onedimension.Instance.hWindow_Final1.DispObj(hXLDCont, "blue");
                }
            }

        }


        //查看结果点集
        internal void ClickResultDgv(DataGridViewCellEventArgs e)
        {
            try
            {
                // Header clicks report row -1 and are ignored.
                if (e.RowIndex == -1)
                {
                    return;
                }
                // Redraws the image first so only the chosen edge's cross is shown.
                UI_Onedimension.Instance.hWindow_Final1.HobjectToHimage(this.Image);
                int row = e.RowIndex;
                string name = UI_Onedimension.Instance.dgv_matchResult.Rows[row].Cells[0].Value.ToString();
                // Cells 1 and 2 hold row and column as written by ExeModule; non-numeric text
                // there, or an empty first cell, throws into the catch, where it is logged.
                double edgeRow = Convert.ToDouble(UI_Onedimension.Instance.dgv_matchResult.Rows[row].Cells[1].Value);
                double edgeCol = Convert.ToDouble(UI_Onedimension.Instance.dgv_matchResult.Rows[row].Cells[2].Value);


                HOperatorSet.GenCrossContourXld(out HObject cross, edgeRow, edgeCol, 20, 0);

                UI_Onedimension.Instance.hWindow_Final1.DispObj(cross, "red");
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }


        }

        /// <summary>
        /// 执行月方法 返回结果
        /// </summary>
        /// <returns></returns>
        public override bool ExeModule()
        {
            // Runs the measurement for the job: reads inputs, builds the expected line, measures,
            // orders the edges, fills the grid and records one CommonResult per edge. Returns
            // false on a missing form or image, and on any exception, which also sets the
            // run-state output to false.
            try
            {
                base.DelectOutput();
                if (UI_Onedimension.Instance == null)
                {
                    UI_Out.M_instance.OutputMsg("未实例，需要重新配置参数", Color.Red);
                    return false;
                }
                this.GetImage();
                // GetImage catches its own errors; only a still-null image stops the run here.
                if (this.Image == null)
                {
                    UI_Out.M_instance.Output("无图像输入", Color.Red);
                    return false;
                }

                // Both are NonSerialized and may be null after loading.
                if (commonResult == null) commonResult = new CommonResult();
                if (ResultsList == null) ResultsList = new List<CommonResult>();

                // Cleared rather than replaced, so an entry already in ResultsDic stays the same
                // object.
                if (ResultsList.Count > 0) ResultsList.Clear();
                if (unitCell.ResultsDic == null) unitCell.ResultsDic = new Dictionary<string, List<CommonResult>>();
                if (!unitCell.ResultsDic.ContainsKey(ModuleParam.ModuleName))
                {
                    unitCell.ResultsDic.Add(ModuleParam.ModuleName, ResultsList);
                }
                // Edges collected here are sorted below and drive the grid and the CommonResult
                // records.
                List<OneDimension> L_Edge = new List<OneDimension>();
                // Redrawing the image clears earlier overlays from the form window.
                if (Runtool)
                {
                    //清除
                    UI_Onedimension.Instance.hWindow_Final1.HobjectToHimage(this.Image);
                }

                ///卡尺变换
                HTuple rowEdge = new HTuple(), colEdge = new HTuple(), amplitude = new HTuple(), distance = new HTuple();
                this.newExpectLineStartRow.Clear();
                this.newExpectLineStartCol.Clear();
                this.newExpectLineEndRow.Clear();
                this.newExpectLineEndCol.Clear();
                if (L_result0.Count != 0)
                {
                    for (int i = 0; i < L_result0.Count; i++)
                    {
                        HHomMat2D hom2d = new HHomMat2D();
                        hom2d.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, point1.Point.X, point1.Point.Y, point1.U);
                        hom2d.AffineTransPixel(L_regions[0].getModelData()[0], L_regions[0].getModelData()[1], out HTuple point2d1X, out HTuple point2d1Y);
                        hom2d.AffineTransPixel(L_regions[0].getModelData()[2], L_regions[0].getModelData()[3], out HTuple point2d2X, out HTuple point2d2Y);
                        this.newExpectLineStartRow.Add(point2d1X);
                        this.newExpectLineStartCol.Add(point2d1Y);
                        this.newExpectLineEndRow.Add(point2d2X);
                        this.newExpectLineEndCol.Add(point2d2Y);
                    }
                }
                else
                {
                    newExpectLineStartRow.Clear();
                    newExpectLineStartCol.Clear();
                    newExpectLineEndRow.Clear();
                    newExpectLineEndCol.Clear();
                    newExpectLineStartRow.Add(L_regions[0].getModelData()[0]);
                    newExpectLineStartCol.Add(L_regions[0].getModelData()[1]);
                    newExpectLineEndRow.Add(L_regions[0].getModelData()[2]);
                    newExpectLineEndCol.Add(L_regions[0].getModelData()[3]);
                }
                //转换需要的参数---卡尺宽度  角度 中点
                for (int i = 0; i < newExpectLineEndRow.Count; i++)
                {
                    double midRow = 0.5 * (newExpectLineStartRow[0] + newExpectLineEndRow[0]);
                    double midCol = 0.5 * (newExpectLineStartCol[0] + newExpectLineEndCol[0]);
                    double deltaRow = newExpectLineStartRow[0] - newExpectLineEndRow[0];
                    double deltaCol = newExpectLineEndCol[0] - newExpectLineStartCol[0];
                    double phi = Math.Atan2(deltaRow, deltaCol);
                    double lengthWH = 0.5 * Math.Sqrt(deltaRow * deltaRow + deltaCol * deltaCol);
                    double lengthR = RoiWidthLen2;
                    HTuple width, height;
                    HOperatorSet.GetImageSize(Image, out width, out height);

                    HMeasure measureHandle = new HMeasure();
                    if (!this.bPhi)
                        measureHandle.GenMeasureRectangle2(midRow, midCol, phi, lengthWH, lengthR, width, height, interpolation);
                    else
                    {
                        toolA -= this.angeleChange;
                        //X
                        var cenX = toolX / this.Scalepix + width.D / 2;
                        //Y
                        var cenY = toolY / this.Scalepix + height.D / 2;
                        measureHandle.GenMeasureRectangle2(cenY, cenX, toolPhi, lengthWH, lengthR, width, height, interpolation);
                        HRegion hRegion = new HRegion();
                        hRegion.GenRectangle2(cenY, cenX, toolPhi, lengthWH, lengthR);

                        // In bPhi mode the rectangle and the direction arrow are also published as
                        // outputs.
                        AddOutPutParam("卡尺", DataType.HRegion.ToString(), hRegion);
                        double arrowEndRow = cenY - lengthWH / 2 * Math.Sin(toolPhi);
                        double arrowEndCol = cenX + lengthWH / 2 * Math.Cos(toolPhi);
                        arrow?.Dispose(); arrow = new HObject();
                        //显示箭头
                        HOperatorSet.GenEmptyObj(out arrow);
                        gen_arrow_contour_xld(out arrow, cenY, cenX, arrowEndRow, arrowEndCol, 50, 125);
                        if (UI_Onedimension.Instance.Visible)
                        {
                            UI_Onedimension.Instance.hWindow_Final1.DispObj(hRegion, "blue");
                            UI_Onedimension.Instance.hWindow_Final1.DispObj(arrow, "green");
                        }
                        HXLD hXLD = new HXLD(arrow);
                        AddOutPutParam("搜索方向", DataType.HXLD.ToString(), hXLD);

                        toolA += this.angeleChange;
                        // Draws on the main image window only when Solution.starfrom is set and
                        // Operatoolrun is not.
                        if (Solution.starfrom)
                        {
                            if (!Operatoolrun)
                            {
                                GetImageWindowControl().hwc_imageWindow.DispObj(hRegion, "blue");
                                GetImageWindowControl().hwc_imageWindow.DispObj(hXLD, "green");
                            }
                        }
                    }

                    // Same edge search as in ShowContour, with the same parameters.
                    Image.MeasurePos(measureHandle, Sigma, AmplitudeThreshold, polarity, edgeSelect, out rowEdge, out colEdge, out amplitude, out distance);

                    measureHandle.ClearHandle();


                }
                if (rowEdge.Length > 0)
                {
                        // Values are rounded to three decimals. The last edge gets no Distance
                        // because distance has one entry fewer, so it keeps its default.
                        for (int i = 0; i < rowEdge.Length; i++)
                        {
                            OneDimension edge = default(OneDimension);
                            edge.Row = Math.Round(rowEdge[i].D, 3);
                            edge.Col = Math.Round(colEdge[i].D, 3);
                        edge.Amplitude = Math.Round(amplitude[i].D, 3);
                        if (distance.Length > i)
                            edge.Distance = Math.Round(distance[i].D, 3);
                            L_Edge.Add(edge);
                        }


                        // Two exchange passes order the edges. The first moves a later edge ahead
                        // when its row is more than 50 smaller, grouping edges by row; the second,
                        // for edges whose rows differ by under 50, moves a later edge ahead when
                        // its column is more than 50 smaller. Example: (200,10), (100,300),
                        // (110,50) become (100,300), (110,50), (200,10), then (110,50), (100,300),
                        // (200,10).
                        OneDimension edge1;
                        //先找最外行
                        for (int i = 0; i < L_Edge.Count; i++)
                        {
                            for (int j = i + 1; j < L_Edge.Count; j++)
                            {
                                if (L_Edge[i].Row - L_Edge[j].Row > 50)
                                {
                                    edge1 = L_Edge[i];
                                    L_Edge[i] = L_Edge[j];
                                    L_Edge[j] = edge1;
                                }
                            }
                        }


                        //找最外圈
                        for (int i = 0; i < L_Edge.Count; i++)
                        {
                            for (int j = i + 1; j < L_Edge.Count; j++)
                            {
                                if (L_Edge[i].Col - L_Edge[j].Col > 50 && Math.Abs(L_Edge[i].Row - L_Edge[j].Row) < 50)
                                {
                                    edge1 = L_Edge[i];
                                    L_Edge[i] = L_Edge[j];
                                    L_Edge[j] = edge1;
                                }
                            }
                        }
                    }
                

                // Grid rows follow the sorted L_Edge, numbered from 1; the crosses below follow
                // the unsorted rowEdge order.
                UI_Onedimension.Instance.dgv_matchResult.Rows.Clear();
                for (int i = 0; i < L_Edge.Count; i++)
                {
                    if (hXLDCont == null) hXLDCont = new HXLDCont();
                    if (CheckResult)
                    {
                        var hXLDConts = new List<HXLD>();
                        // For each grid row all edges are marked again and the full list is added
                        // as the "结果点" output.
                        for (int j = 0; j < rowEdge.Length; j++)
                        {
                            hXLDCont.GenCrossContourXld(rowEdge[j].D, colEdge[j].D, 50, 0);
                            HXLD hXLDCont1 = new HXLD(hXLDCont);
                            hXLDConts.Add(hXLDCont1);
                            // Marks go to the form when it is visible, otherwise to the main image
                            // window unless Operatoolrun is set.
                            if (UI_Onedimension.Instance.Visible)
                            {
                                UI_Onedimension.Instance.hWindow_Final1.DispObj(hXLDCont, "blue");
                            }
                            else
                            {
                                if (!Operatoolrun)
                                {
                                    GetImageWindowControl().hwc_imageWindow.DispObj(hXLDCont, "blue");
                                }
                            }

                        }

                        AddOutPutParam("结果点", DataType.HXLD_Array.ToString(), hXLDConts);
                    }
                    int rowindex = UI_Onedimension.Instance.dgv_matchResult.Rows.Add();
                    UI_Onedimension.Instance.dgv_matchResult.Rows[rowindex].Cells[0].Value = i + 1;
                    UI_Onedimension.Instance.dgv_matchResult.Rows[rowindex].Cells[1].Value = Math.Round(L_Edge[i].Row, 3);
                    UI_Onedimension.Instance.dgv_matchResult.Rows[rowindex].Cells[2].Value = Math.Round(L_Edge[i].Col, 3);
                    UI_Onedimension.Instance.dgv_matchResult.Rows[rowindex].Cells[3].Value = Math.Round(L_Edge[i].Amplitude, 3);
                // Skipped for the last edge, leaving its cell 4 empty.
                if (distance.Length > i)
                    UI_Onedimension.Instance.dgv_matchResult.Rows[rowindex].Cells[4].Value = Math.Round(L_Edge[i].Distance, 3);




                //保存结果信息
                commonResult = new CommonResult();
                    // A new CommonResult per edge, so ResultsList holds distinct objects.
                    commonResult.ProjectId = ModuleParam.ProjectID;
                    commonResult.Tooltype = ModuleParam.tooltype;
                    commonResult.Q_ROW = L_Edge[i].Row;
                    commonResult.Q_COL = L_Edge[i].Col;
                    HOperatorSet.GetImageSize(Image, out HTuple width, out HTuple height); //查看图像的大小
                // Distance from the edge to the image centre. Example: a 640 by 480 image and an
                // edge at row 240, column 420 give 100.
                var distanceToCenter = Math.Sqrt((L_Edge[i].Row - height / 2) * (L_Edge[i].Row - height / 2)
                            + (L_Edge[i].Col - width / 2) * (L_Edge[i].Col - width / 2));
                commonResult.Distance = distanceToCenter;
                    ResultsList.Add(commonResult);
                    // Reassigned on each pass with the same list that the entry already points to.
                    unitCell.ResultsDic[ModuleParam.ModuleName] = ResultsList;
                }




                // Reached only when no step above threw; marks the run as successful.
                AddOutPutParam("模块运行状态", DataType.Bool.ToString(), true);
                return true;
            }
            catch (Exception ex)
            {

                // Any exception, including one from an empty L_regions or templatePose, ends here
                // with a false run state.
                AddOutPutParam("模块运行状态", DataType.Bool.ToString(), false);
                Log.SaveError(ex);
                return false;
            }

        }

        ///画箭头
        public void gen_arrow_contour_xld(out HObject ho_Arrow, HTuple hv_Row1,
             HTuple hv_Column1, HTuple hv_Row2, HTuple hv_Column2, HTuple hv_HeadLength,
             HTuple hv_HeadWidth)
        {
            // Local iconic variables 

            HObject ho_TempArrow = null;
            // Local control variables 

            HTuple hv_Length = new HTuple(), hv_ZeroLengthIndices = new HTuple();
            // Builds one XLD arrow per start and end pair, pointing from (Row1, Column1) to (Row2,
            // Column2) with a head HeadLength long and HeadWidth wide; the callers here pass one
            // pair with head 50 by 125.
            HTuple hv_DR = new HTuple(), hv_DC = new HTuple(), hv_HalfHeadWidth = new HTuple();
            HTuple hv_RowP1 = new HTuple(), hv_ColP1 = new HTuple();
            HTuple hv_RowP2 = new HTuple(), hv_ColP2 = new HTuple();
            HTuple hv_Index = new HTuple();
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_Arrow);
            // Both start empty so the Dispose calls below are valid on the first use.
            HOperatorSet.GenEmptyObj(out ho_TempArrow);
            //This procedure generates arrow shaped XLD contours,
            //pointing from (Row1, Column1) to (Row2, Column2).
            //If starting and end point are identical, a contour consisting
            //of a single point is returned.
            //
            //input parameteres:
            //Row1, Column1: Coordinates of the arrows' starting points
            //Row2, Column2: Coordinates of the arrows' end points
            //HeadLength, HeadWidth: Size of the arrow heads in pixels
            //
            ho_Arrow.Dispose();
            HOperatorSet.GenEmptyObj(out ho_Arrow);
            //Calculate the arrow length
            hv_Length.Dispose();
            HOperatorSet.DistancePp(hv_Row1, hv_Column1, hv_Row2, hv_Column2, out hv_Length);
            //
            //Mark arrows with identical start and end point
            //(set Length to -1 to avoid division-by-zero exception)
            hv_ZeroLengthIndices.Dispose();
            using (new HDevDisposeHelper())
            {
                hv_ZeroLengthIndices = hv_Length.TupleFind(0);
            }
            // TupleFind returns -1 when nothing matches, so this branch runs only when some arrow
            // has zero length.
            if ((int)(new HTuple(hv_ZeroLengthIndices.TupleNotEqual(-1))) != 0)
            {
                if ((object)(hv_Length) == null)
                    hv_Length = new HTuple();
                hv_Length[hv_ZeroLengthIndices] = -1;
            }
            //
            //Calculate auxiliary variables.
            hv_DR.Dispose();
            using (new HDevDisposeHelper())
            {
                // Unit direction along each arrow; for a zero-length arrow Length is -1 and the
                // difference is 0, so these give 0 instead of dividing by zero.
                hv_DR = (1.0 * (hv_Row2 - hv_Row1)) / hv_Length;
            }
            hv_DC.Dispose();
            using (new HDevDisposeHelper())
            {
                hv_DC = (1.0 * (hv_Column2 - hv_Column1)) / hv_Length;
            }
            hv_HalfHeadWidth.Dispose();
            using (new HDevDisposeHelper())
            {
                hv_HalfHeadWidth = hv_HeadWidth / 2.0;
            }
            //
            //Calculate end points of the arrow head.
            hv_RowP1.Dispose();
            using (new HDevDisposeHelper())
            {
                // Head corners: step back HeadLength from the tip along the arrow, then half the
                // head width to each side across it. Example: (0,0) to (0,100) with head 20 by 10
                // gives corners (5,80) and (-5,80).
                hv_RowP1 = hv_Row1 + ((hv_Length - hv_HeadLength) * hv_DR) + (hv_HalfHeadWidth * hv_DC);
            }
            hv_ColP1.Dispose();
            using (new HDevDisposeHelper())
            {
                hv_ColP1 = hv_Column1 + ((hv_Length - hv_HeadLength) * hv_DC) - (hv_HalfHeadWidth * hv_DR);
            }
            hv_RowP2.Dispose();
            using (new HDevDisposeHelper())
            {
                hv_RowP2 = hv_Row1 + ((hv_Length - hv_HeadLength) * hv_DR) - (hv_HalfHeadWidth * hv_DC);
            }
            hv_ColP2.Dispose();
            using (new HDevDisposeHelper())
            {
                hv_ColP2 = hv_Column1 + ((hv_Length - hv_HeadLength) * hv_DC) + (hv_HalfHeadWidth * hv_DR);
            }
            //
            //Finally create output XLD contour for each input point pair
            hv_Index = 0;
            // One contour per pair; the index runs over all entries of Length.
            for (; (int)hv_Index <= (int)((new HTuple(hv_Length.TupleLength())) - 1); hv_Index = (int)hv_Index + 1)
            {
                if ((int)(new HTuple(((hv_Length.TupleSelect(hv_Index))).TupleEqual(-1))) != 0)
                {
                    //Single point arrow
                    ho_TempArrow.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        HOperatorSet.GenContourPolygonXld(out ho_TempArrow, hv_Row1.TupleSelect(
                            hv_Index), hv_Column1.TupleSelect(hv_Index));
                    }
                }
                else
                {
                    //Normal arrow
                    ho_TempArrow.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        // Polygon goes start, tip, corner 1, tip, corner 2, tip, so the head is
                        // drawn as two strokes meeting at the tip.
                        HOperatorSet.GenContourPolygonXld(out ho_TempArrow, hv_Row1.TupleSelect(hv_Index)
                            .TupleConcat(hv_Row2.TupleSelect(hv_Index))
                            .TupleConcat(hv_RowP1.TupleSelect(hv_Index))
                            .TupleConcat(hv_Row2.TupleSelect(hv_Index))
                            .TupleConcat(hv_RowP2.TupleSelect(hv_Index))
                            .TupleConcat(hv_Row2.TupleSelect(hv_Index)),
                            hv_Column1.TupleSelect(hv_Index)
                            .TupleConcat(hv_Column2.TupleSelect(hv_Index))
                            .TupleConcat(hv_ColP1.TupleSelect(hv_Index))
                            .TupleConcat(hv_Column2.TupleSelect(hv_Index))
                            .TupleConcat(hv_ColP2.TupleSelect(hv_Index))
                            .TupleConcat(hv_Column2.TupleSelect(hv_Index)));
                    }
                }

                {
                    HObject ExpTmpOutVar_1;
                    // ConcatObj returns a new object, so the old ho_Arrow is disposed and replaced
                    // to keep one growing collection.
                    HOperatorSet.ConcatObj(ho_Arrow, ho_TempArrow, out ExpTmpOutVar_1);
                    ho_Arrow.Dispose();
                    ho_Arrow = ExpTmpOutVar_1;
                }
            }
            ho_TempArrow.Dispose();

            // Releases the HALCON memory held by the local tuples.
            hv_Length.Dispose();
            hv_ZeroLengthIndices.Dispose();
            hv_DR.Dispose();
            hv_DC.Dispose();
            hv_HalfHeadWidth.Dispose();
            hv_RowP1.Dispose();
            hv_ColP1.Dispose();
            hv_RowP2.Dispose();
            hv_ColP2.Dispose();
            hv_Index.Dispose();

            return;
        }
    }
}
