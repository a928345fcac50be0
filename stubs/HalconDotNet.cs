// Stand-in for HALCON's .NET library (HalconDotNet), which no registry serves. It holds only the
// members that the step calls, and they do the real work: tuples, rigid transforms, contours and
// regions that keep their geometry, and 1D edge measuring along a rectangle.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace HalconDotNet
{
    [Serializable]
    public class HTuple : IDisposable
    {
        /// <summary>
        /// Every element is a double in this stub, unlike HALCON's HTuple, which also holds
        /// integers and strings.
        /// </summary>
        internal readonly double[] values;

        public HTuple() { values = new double[0]; }
        public HTuple(HTuple tuple) { values = (double[])tuple.values.Clone(); }
        public HTuple(double[] values) { this.values = values; }

        public static implicit operator HTuple(int value) => new HTuple(new double[] { value });
        public static implicit operator HTuple(double value) => new HTuple(new[] { value });
        public static implicit operator int(HTuple tuple) => (int)tuple.D;
        public static implicit operator double(HTuple tuple) => tuple.D;

        public int Length => values.Length;
        public double D => values[0];

        public HTuple this[HTuple index]
        {
            get => TupleSelect(index);
            set { foreach (double i in index.values) values[(int)i] = value.D; }
        }

        // Element-wise, a one-element tuple standing for every element of the other.
        private static HTuple Op(HTuple a, HTuple b, Func<double, double, double> f)
        {
            if (a.Length == 0 || b.Length == 0) return new HTuple();
            var result = new double[Math.Max(a.Length, b.Length)];
            for (int i = 0; i < result.Length; i++)
                result[i] = f(a.values[a.Length == 1 ? 0 : i], b.values[b.Length == 1 ? 0 : i]);
            return new HTuple(result);
        }
        public static HTuple operator +(HTuple a, HTuple b) => Op(a, b, (x, y) => x + y);
        public static HTuple operator -(HTuple a, HTuple b) => Op(a, b, (x, y) => x - y);
        public static HTuple operator *(HTuple a, HTuple b) => Op(a, b, (x, y) => x * y);
        public static HTuple operator /(HTuple a, HTuple b) => Op(a, b, (x, y) => x / y);

        /// <summary>The indices of the elements equal to the one given, or -1 where there are none.</summary>
        public HTuple TupleFind(HTuple toFind)
        {
            var found = Enumerable.Range(0, Length).Where(i => values[i] == toFind.D).Select(i => (double)i).ToArray();
            return found.Length > 0 ? new HTuple(found) : -1;
        }
        public HTuple TupleEqual(HTuple tuple) => values.SequenceEqual(tuple.values) ? 1 : 0;
        public HTuple TupleNotEqual(HTuple tuple) => values.SequenceEqual(tuple.values) ? 0 : 1;
        public HTuple TupleSelect(HTuple index) => new HTuple(index.values.Select(i => values[(int)i]).ToArray());
        public HTuple TupleConcat(HTuple tuple) => new HTuple(values.Concat(tuple.values).ToArray());
        public HTuple TupleLength() => Length;
        public void Dispose() { }
    }

    public class HDevDisposeHelper : IDisposable
    {
        public void Dispose() { }
    }

    public class HObject : IDisposable
    {
        /// <summary>One entry an object: a contour as row, column pairs, or a rectangle as row, column, phi, length1, length2.</summary>
        public List<double[]> Geometry = new List<double[]>();

        public HObject() { }
        public HObject(HObject obj) { Geometry.AddRange(obj.Geometry); }
        /// <summary>
        /// Dispose does nothing in this stub, unlike HALCON, where it frees the native object.
        /// </summary>
        public void Dispose() { }
    }

    public class HXLD : HObject
    {
        public HXLD() { }
        public HXLD(HObject obj) : base(obj) { }
    }

    public class HXLDCont : HXLD
    {
        public void GenCrossContourXld(double row, double column, double size, double angle)
        {
            Geometry = new List<double[]> { HOperatorSet.Cross(row, column, size, angle) };
        }
    }

    public class HRegion : HObject
    {
        public void GenRectangle2(double row, double column, double phi, double length1, double length2)
        {
            Geometry = new List<double[]> { new[] { row, column, phi, length1, length2 } };
        }
    }

    public class HMeasure
    {
        internal double row, column, phi, length1, length2;

        public void GenMeasureRectangle2(double row, double column, double phi, double length1, double length2, int width, int height, string interpolation)
        {
            // The width, height and interpolation arguments are ignored in this stub, unlike
            // HALCON, which uses them to set up the measure. MeasurePos below simply samples the
            // nearest pixel.
            this.row = row; this.column = column; this.phi = phi; this.length1 = length1; this.length2 = length2;
        }
        /// <summary>
        /// Does nothing in this stub, unlike HALCON, where it frees the measure handle.
        /// </summary>
        public void ClearHandle() { }
    }

    public class HHomMat2D
    {
        // row' = m[0] row + m[1] column + m[2]; column' = m[3] row + m[4] column + m[5]
        private double[] m = { 1, 0, 0, 0, 1, 0 };

        /// <summary>Rotation by angle2 - angle1 about (row1, column1), then (row1, column1) moved onto (row2, column2).</summary>
        public void VectorAngleToRigid(HTuple row1, HTuple column1, HTuple angle1, HTuple row2, HTuple column2, HTuple angle2)
        {
            double a = angle2.D - angle1.D, cos = Math.Cos(a), sin = Math.Sin(a);
            m = new[] { cos, -sin, row2.D - cos * row1.D + sin * column1.D, sin, cos, column2.D - sin * row1.D - cos * column1.D };
        }

        public void AffineTransPixel(HTuple row, HTuple column, out HTuple rowTrans, out HTuple columnTrans)
        {
            rowTrans = m[0] * row + m[1] * column + m[2];
            columnTrans = m[3] * row + m[4] * column + m[5];
        }
    }

    public class HImage : HObject
    {
        private readonly int width, height;
        private readonly double[] grey;

        /// <summary>Reads a picture file into grey values (the mean of red, green and blue).</summary>
        public HImage(string fileName)
        {
            // Unlike HALCON, which reads a colour file as a three-channel image, this stub keeps a
            // single grey channel.
            using (var bitmap = new Bitmap(fileName))
            {
                width = bitmap.Width; height = bitmap.Height; grey = new double[width * height];
                for (int r = 0; r < height; r++)
                    for (int c = 0; c < width; c++)
                    {
                        Color color = bitmap.GetPixel(c, r);
                        grey[r * width + c] = (color.R + color.G + color.B) / 3.0;
                    }
            }
        }

        public void GetImageSize(out HTuple width, out HTuple height)
        {
            width = this.width;
            height = this.height;
        }

        /// <summary>
        /// Edges along the measure rectangle's major axis, from the start of the drawn line toward its
        /// end: each profile sample is the mean grey value across +-length2, the profile is smoothed by
        /// a Gaussian of sigma, and edges are the extrema of its first derivative that reach the threshold.
        /// </summary>
        public void MeasurePos(HMeasure measure, double sigma, double threshold, string transition, string select,
            out HTuple rowEdge, out HTuple columnEdge, out HTuple amplitude, out HTuple distance)
        {
            double sin = Math.Sin(measure.phi), cos = Math.Cos(measure.phi);
            int n = (int)Math.Floor(2 * measure.length1) + 1, across = (int)Math.Round(measure.length2);
            var profile = new double[n];
            for (int k = 0; k < n; k++)
            {
                double t = k - measure.length1, sum = 0;
                int count = 0;
                for (int s = -across; s <= across; s++)
                {
                    int r = (int)Math.Round(measure.row - t * sin + s * cos), c = (int)Math.Round(measure.column + t * cos + s * sin);
                    if (r < 0 || c < 0 || r >= height || c >= width) continue;
                    sum += grey[r * width + c];
                    count++;
                }
                profile[k] = count > 0 ? sum / count : 0;
            }

            int radius = (int)Math.Ceiling(3 * sigma);
            var kernel = Enumerable.Range(-radius, 2 * radius + 1).Select(j => Math.Exp(-j * j / (2 * sigma * sigma))).ToArray();
            double weight = kernel.Sum();
            var smooth = new double[n];
            for (int k = 0; k < n; k++)
                for (int j = -radius; j <= radius; j++)
                    smooth[k] += kernel[j + radius] / weight * profile[Math.Min(Math.Max(k + j, 0), n - 1)];
            var derivative = new double[n];
            for (int k = 1; k < n - 1; k++)
                derivative[k] = (smooth[k + 1] - smooth[k - 1]) / 2;

            var positions = new List<double>();
            var amplitudes = new List<double>();
            for (int k = 1; k < n - 1; k++)
            {
                double left = Math.Abs(derivative[k - 1]), here = Math.Abs(derivative[k]), right = Math.Abs(derivative[k + 1]);
                if (here < threshold || here < left || here <= right) continue;
                if (transition == "positive" && derivative[k] < 0 || transition == "negative" && derivative[k] > 0) continue;
                double curve = left - 2 * here + right;
                positions.Add(k + (curve != 0 ? 0.5 * (left - right) / curve : 0) - measure.length1);
                amplitudes.Add(derivative[k]);
            }
            if (positions.Count > 1 && select != "all")
            {
                int keep = select == "first" ? 0 : positions.Count - 1;
                positions = new List<double> { positions[keep] };
                amplitudes = new List<double> { amplitudes[keep] };
            }
            rowEdge = new HTuple(positions.Select(t => measure.row - t * sin).ToArray());
            columnEdge = new HTuple(positions.Select(t => measure.column + t * cos).ToArray());
            amplitude = new HTuple(amplitudes.ToArray());
            distance = new HTuple(positions.Skip(1).Select((t, i) => Math.Abs(t - positions[i])).ToArray());
        }
    }

    public static class HOperatorSet
    {
        /// <summary>A cross as one contour: both ends of its first arm, the centre, both ends of the second.</summary>
        internal static double[] Cross(double row, double column, double size, double angle)
        {
            double dr = -Math.Sin(angle) * size / 2, dc = Math.Cos(angle) * size / 2;
            return new[] { row - dr, column - dc, row + dr, column + dc, row, column, row - dc, column + dr, row + dc, column - dr };
        }

        public static void GetImageSize(HObject image, out HTuple width, out HTuple height)
        {
            ((HImage)image).GetImageSize(out width, out height);
        }

        public static void GenCrossContourXld(out HObject cross, HTuple row, HTuple column, HTuple size, HTuple angle)
        {
            cross = new HXLDCont();
            // Only the first size and angle are used for every cross, unlike HALCON, which also
            // accepts one size and one angle per point.
            for (int i = 0; i < row.Length; i++)
                cross.Geometry.Add(Cross(row.values[i], column.values[i], size.D, angle.D));
        }

        public static void GenEmptyObj(out HObject emptyObject)
        {
            emptyObject = new HObject();
        }

        public static void DistancePp(HTuple row1, HTuple column1, HTuple row2, HTuple column2, out HTuple distance)
        {
            HTuple dr = row2 - row1, dc = column2 - column1;
            distance = new HTuple((dr * dr + dc * dc).values.Select(Math.Sqrt).ToArray());
        }

        public static void GenContourPolygonXld(out HObject contour, HTuple row, HTuple column)
        {
            contour = new HXLDCont();
            contour.Geometry.Add(Enumerable.Range(0, row.Length).SelectMany(i => new[] { row.values[i], column.values[i] }).ToArray());
        }

        public static void ConcatObj(HObject objects1, HObject objects2, out HObject objectsConcat)
        {
            objectsConcat = new HObject(objects1);
            objectsConcat.Geometry.AddRange(objects2.Geometry);
        }
    }
}
