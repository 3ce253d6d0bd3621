// Stand-in for the native 3D engine and its binding (no drawing): cameras, modelling and texture matrices, and the small vector/matrix math they use.
using System;

namespace QUADATO.Harness.Interop
{
	/// <summary>Vectors as float[3]; matrices as float[16], row-major, row vectors (p' = p * M, translation in 12..14).</summary>
	internal static class VM
	{
		public static float[] Identity() { return new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }; }

		public static float[] Mul(float[] a, float[] b)
		{
			float[] r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float s = 0;
					for (int k = 0; k < 4; k++) s += a[i * 4 + k] * b[k * 4 + j];
					r[i * 4 + j] = s;
				}
			return r;
		}

		public static float[] Translation(double x, double y, double z)
		{
			float[] m = Identity();
			m[12] = (float)x; m[13] = (float)y; m[14] = (float)z;
			return m;
		}

		public static float[] Scaling(double x, double y, double z)
		{
			float[] m = Identity();
			m[0] = (float)x; m[5] = (float)y; m[10] = (float)z;
			return m;
		}

		/// <summary>Rotation about X by theta, then Y by phi, then Z by psi (degrees).</summary>
		public static float[] Rotation(double theta, double phi, double psi)
		{
			double a = theta * Math.PI / 180, b = phi * Math.PI / 180, c = psi * Math.PI / 180;
			float ca = (float)Math.Cos(a), sa = (float)Math.Sin(a), cb = (float)Math.Cos(b), sb = (float)Math.Sin(b), cc = (float)Math.Cos(c), sc = (float)Math.Sin(c);
			float[] rx = { 1, 0, 0, 0, 0, ca, sa, 0, 0, -sa, ca, 0, 0, 0, 0, 1 };
			float[] ry = { cb, 0, -sb, 0, 0, 1, 0, 0, sb, 0, cb, 0, 0, 0, 0, 1 };
			float[] rz = { cc, sc, 0, 0, -sc, cc, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
			return Mul(Mul(rx, ry), rz);
		}

		public static float[] Point(float[] p, float[] m)
		{
			if (m == null) return new[] { p[0], p[1], p[2] };
			float x = p[0], y = p[1], z = p[2];
			float w = x * m[3] + y * m[7] + z * m[11] + m[15];
			if (w == 0) w = 1;
			return new[] { (x * m[0] + y * m[4] + z * m[8] + m[12]) / w, (x * m[1] + y * m[5] + z * m[9] + m[13]) / w, (x * m[2] + y * m[6] + z * m[10] + m[14]) / w };
		}

		/// <summary>The inverse (Gauss-Jordan); null when singular.</summary>
		public static float[] Inverse(float[] m)
		{
			double[,] a = new double[4, 8];
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++) a[i, j] = m[i * 4 + j];
				a[i, 4 + i] = 1;
			}
			for (int c = 0; c < 4; c++)
			{
				int p = c;
				for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
				if (Math.Abs(a[p, c]) < 1e-12) return null;
				for (int j = 0; j < 8; j++) { double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
				double d = a[c, c];
				for (int j = 0; j < 8; j++) a[c, j] /= d;
				for (int r = 0; r < 4; r++)
				{
					if (r == c) continue;
					double f = a[r, c];
					if (f != 0) for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
				}
			}
			float[] inv = new float[16];
			for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) inv[i * 4 + j] = (float)a[i, 4 + j];
			return inv;
		}

		public static float[] Sub(float[] a, float[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
		public static float[] Add(float[] a, float[] b) { return new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] }; }
		public static float[] Scale(float[] a, double s) { return new[] { (float)(a[0] * s), (float)(a[1] * s), (float)(a[2] * s) }; }
		public static float Dot(float[] a, float[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
		public static float[] Cross(float[] a, float[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
		public static float Length(float[] a) { return (float)Math.Sqrt(Dot(a, a)); }

		public static float[] Norm(float[] a)
		{
			float l = Length(a);
			return l < 1e-20f ? new float[] { 0, 0, 0 } : Scale(a, 1.0 / l);
		}

		/// <summary>Rotates v about the unit axis by degrees (Rodrigues).</summary>
		public static float[] Rotate(float[] v, float[] axis, double degrees)
		{
			double t = degrees * Math.PI / 180, c = Math.Cos(t), s = Math.Sin(t);
			float[] k = Norm(axis);
			float[] kxv = Cross(k, v);
			double kv = Dot(k, v);
			return new[] { (float)(v[0] * c + kxv[0] * s + k[0] * kv * (1 - c)), (float)(v[1] * c + kxv[1] * s + k[1] * kv * (1 - c)), (float)(v[2] * c + kxv[2] * s + k[2] * kv * (1 - c)) };
		}

		/// <summary>Any unit vector perpendicular to n.</summary>
		public static float[] Perpendicular(float[] n)
		{
			float[] a = Math.Abs(n[0]) < 0.9f ? new float[] { 1, 0, 0 } : new float[] { 0, 1, 0 };
			return Norm(Cross(n, a));
		}
	}

	public partial class Module1
	{
		#region Camera

		/// <summary>The segment's own camera, else the nearest owner's, else the default camera.</summary>
		internal static Camera NetCamera(Seg s)
		{
			for (Seg c = s; c != null; c = c.Owner)
				if (c.Camera != null) return c.Camera;
			return new Camera();
		}

		/// <summary>The segment's own camera, made from the net camera when it has none.</summary>
		private static Camera OwnCamera(CharPointer segment)
		{
			Seg s = Db.Existing(segment);
			if (s.Camera == null) s.Camera = NetCamera(s).Clone();
			return s.Camera;
		}

		/// <summary>The unit vectors of a camera: right, up (orthogonal to the view direction) and forward (eye to target).</summary>
		internal static void CameraFrame(Camera c, out float[] right, out float[] up, out float[] forward)
		{
			forward = VM.Norm(VM.Sub(c.Tgt, c.Pos));
			if (VM.Length(forward) == 0) forward = new float[] { 0, 0, 1 };
			right = VM.Norm(VM.Cross(c.Up, forward));
			if (VM.Length(right) == 0) right = VM.Perpendicular(forward);
			up = VM.Cross(forward, right);
		}

		public static void HC_QSet_Camera_Position(CharPointer segment, float x, float y, float z) { OwnCamera(segment).Pos = new[] { x, y, z }; }
		public static void HC_QSet_Camera_Target(CharPointer segment, float x, float y, float z) { OwnCamera(segment).Tgt = new[] { x, y, z }; }
		public static void HC_QSet_Camera_Up_Vector(CharPointer segment, float x, float y, float z) { OwnCamera(segment).Up = new[] { x, y, z }; }

		public static void HC_QSet_Camera_Field(CharPointer segment, float width, float height)
		{
			if (!(width > 0) || !(height > 0)) throw new ArgumentException("HC_QSet_Camera_Field: the field must be positive");
			Camera c = OwnCamera(segment);
			c.W = width;
			c.H = height;
		}

		/// <summary>"perspective", "orthographic" or "stretched" (an "oblique ..." suffix is kept).</summary>
		public static void HC_QSet_Camera_Projection(CharPointer segment, CharPointer projection)
		{
			string p = Db.Lower(Db.Str(projection));
			if (string.IsNullOrEmpty(p)) throw new ArgumentException("HC_QSet_Camera_Projection: no projection");
			if (!(p.StartsWith("perspective") || p.StartsWith("orthographic") || p.StartsWith("stretched")))
				throw new ArgumentException("HC_QSet_Camera_Projection: unknown projection \"" + p + "\"");
			OwnCamera(segment).Proj = p;
		}

		public static void HC_QUnSet_Camera(CharPointer segment) { Db.Existing(segment).Camera = null; }

		public static void HC_QShow_Camera_Position(CharPointer segment, out float x, out float y, out float z)
		{
			Camera c = NetCamera(Db.Existing(segment));
			x = c.Pos[0]; y = c.Pos[1]; z = c.Pos[2];
		}

		public static void HC_QShow_Camera_Target(CharPointer segment, out float x, out float y, out float z)
		{
			Camera c = NetCamera(Db.Existing(segment));
			x = c.Tgt[0]; y = c.Tgt[1]; z = c.Tgt[2];
		}

		public static void HC_QShow_Camera_Up_Vector(CharPointer segment, out float x, out float y, out float z)
		{
			Camera c = NetCamera(Db.Existing(segment));
			x = c.Up[0]; y = c.Up[1]; z = c.Up[2];
		}

		public static void HC_QShow_Camera_Field(CharPointer segment, out float width, out float height)
		{
			Camera c = NetCamera(Db.Existing(segment));
			width = c.W; height = c.H;
		}

		public static void HC_QShow_Camera_Projection(CharPointer segment, out string projection) { projection = NetCamera(Db.Existing(segment)).Proj; }

		/// <summary>Moves eye and target together along the camera's right, up and forward directions.</summary>
		public static void HC_QDolly_Camera(CharPointer segment, double right, double up, double @in)
		{
			Camera c = OwnCamera(segment);
			float[] r, u, f;
			CameraFrame(c, out r, out u, out f);
			float[] d = VM.Add(VM.Add(VM.Scale(r, right), VM.Scale(u, up)), VM.Scale(f, @in));
			c.Pos = VM.Add(c.Pos, d);
			c.Tgt = VM.Add(c.Tgt, d);
		}

		/// <summary>Moves the eye around the target: theta degrees about the up direction, phi about the right direction.</summary>
		public static void HC_QOrbit_Camera(CharPointer segment, double theta, double phi)
		{
			Camera c = OwnCamera(segment);
			float[] r, u, f;
			CameraFrame(c, out r, out u, out f);
			float[] off = VM.Sub(c.Pos, c.Tgt);
			off = VM.Rotate(off, u, theta);
			r = VM.Rotate(r, u, theta);
			off = VM.Rotate(off, r, phi);
			c.Up = VM.Rotate(u, r, phi);
			c.Pos = VM.Add(c.Tgt, off);
		}

		/// <summary>Turns the target around the eye: theta degrees about the up direction, phi about the right direction.</summary>
		public static void HC_QPan_Camera(CharPointer segment, double theta, double phi)
		{
			Camera c = OwnCamera(segment);
			float[] r, u, f;
			CameraFrame(c, out r, out u, out f);
			float[] off = VM.Sub(c.Tgt, c.Pos);
			off = VM.Rotate(off, u, theta);
			r = VM.Rotate(r, u, theta);
			off = VM.Rotate(off, r, phi);
			c.Up = VM.Rotate(u, r, phi);
			c.Tgt = VM.Add(c.Pos, off);
		}

		/// <summary>Turns the up vector about the view direction by theta degrees.</summary>
		public static void HC_QRoll_Camera(CharPointer segment, double theta)
		{
			Camera c = OwnCamera(segment);
			float[] r, u, f;
			CameraFrame(c, out r, out u, out f);
			c.Up = VM.Rotate(u, f, theta);
		}

		/// <summary>Narrows the field by the factor (greater than 1 zooms in).</summary>
		public static void HC_QZoom_Camera(CharPointer segment, double zoom)
		{
			if (!(zoom > 0)) throw new ArgumentException("HC_QZoom_Camera: the factor must be positive");
			Camera c = OwnCamera(segment);
			c.W = (float)(c.W / zoom);
			c.H = (float)(c.H / zoom);
		}

		#endregion

		#region Modelling matrix

		private static float[] Matrix16(float[] m)
		{
			if (m == null) throw new ArgumentNullException("matrix");
			if (m.Length < 16) throw new ArgumentException("a matrix has 16 values");
			return Db.Take(m, 0, 16);
		}

		private static void Append(Seg s, float[] m) { s.Matrix = s.Matrix == null ? m : VM.Mul(s.Matrix, m); }

		public static void HC_Set_Modelling_Matrix(float[] matrix) { Db.Current.Matrix = Matrix16(matrix); }
		public static void HC_UnSet_Modelling_Matrix() { Db.Current.Matrix = null; }
		public static void HC_Translate_Object(double x, double y, double z) { Append(Db.Current, VM.Translation(x, y, z)); }
		public static void HC_Rotate_Object(double theta, double phi, double psi) { Append(Db.Current, VM.Rotation(theta, phi, psi)); }
		public static void HC_Scale_Object(double x, double y, double z) { Append(Db.Current, VM.Scaling(x, y, z)); }

		public static void HC_QSet_Modelling_Matrix(CharPointer segment, float[] matrix) { Db.Existing(segment).Matrix = Matrix16(matrix); }
		public static void HC_QAppend_Modelling_Matrix(CharPointer segment, float[] matrix) { Append(Db.Existing(segment), Matrix16(matrix)); }
		public static void HC_QUnSet_Modelling_Matrix(CharPointer segment) { Db.Existing(segment).Matrix = null; }
		public static void HC_QTranslate_Object(CharPointer segment, double x, double y, double z) { Append(Db.Existing(segment), VM.Translation(x, y, z)); }
		public static void HC_QRotate_Object(CharPointer segment, double theta, double phi, double psi) { Append(Db.Existing(segment), VM.Rotation(theta, phi, psi)); }
		public static void HC_QScale_Object(CharPointer segment, double x, double y, double z) { Append(Db.Existing(segment), VM.Scaling(x, y, z)); }

		/// <summary>Copies 16 values into the caller's array.</summary>
		private static void Out16(float[] src, float[] dest)
		{
			if (dest == null) throw new ArgumentNullException("matrix");
			Array.Copy(src ?? VM.Identity(), dest, 16);
		}

		public static void HC_QShow_Modelling_Matrix(CharPointer segment, float[] matrix) { Out16(Db.Existing(segment).Matrix, matrix); }

		/// <summary>The segment's matrix followed by each owner's, up to the root.</summary>
		internal static float[] NetMatrix(Seg s)
		{
			float[] m = VM.Identity();
			for (Seg c = s; c != null; c = c.Owner)
				if (c.Matrix != null) m = VM.Mul(m, c.Matrix);
			return m;
		}


		#endregion

		#region Texture matrix

		private static void AppendTex(Seg s, float[] m) { s.TexMatrix = s.TexMatrix == null ? m : VM.Mul(s.TexMatrix, m); }

		public static void HC_QSet_Texture_Matrix(CharPointer segment, float[] matrix) { Db.Existing(segment).TexMatrix = Matrix16(matrix); }
		public static void HC_QAppend_Texture_Matrix(CharPointer segment, float[] matrix) { AppendTex(Db.Existing(segment), Matrix16(matrix)); }
		public static void HC_QUnSet_Texture_Matrix(CharPointer segment) { Db.Existing(segment).TexMatrix = null; }
		public static void HC_QTranslate_Texture(CharPointer segment, double x, double y, double z) { AppendTex(Db.Existing(segment), VM.Translation(x, y, z)); }
		public static void HC_QRotate_Texture(CharPointer segment, double x, double y, double z) { AppendTex(Db.Existing(segment), VM.Rotation(x, y, z)); }
		public static void HC_QScale_Texture(CharPointer segment, double x, double y, double z) { AppendTex(Db.Existing(segment), VM.Scaling(x, y, z)); }
		public static void HC_QShow_Texture_Matrix(CharPointer segment, float[] matrix) { Out16(Db.Existing(segment).TexMatrix, matrix); }

		public static void HC_QShow_Net_Texture_Matrix(CharPointer segment, float[] matrix)
		{
			float[] m = VM.Identity();
			for (Seg c = Db.Existing(segment); c != null; c = c.Owner)
				if (c.TexMatrix != null) m = VM.Mul(m, c.TexMatrix);
			Out16(m, matrix);
		}

		#endregion
	}
}
