/*
 * Builds Direct3D meshes and draws them subset by subset: a sphere, a cylinder, extruded 3D text,
 * a flat grid rectangle, or a mesh loaded from a file. Each mesh gets a material array and an
 * optional texture array. Each Create or Load call replaces the current mesh and records its kind
 * in m_nType and its arguments in m_oaProperties. That record lets OnResetDevice rebuild the same
 * mesh after a device reset by replaying the call. Render pairs material i with texture i for
 * subset i. Resize scales the current mesh's vertex positions, and MeshBounds reports an extent
 * only for text meshes.
 */
using System;
using System.IO;
using System.Drawing; 
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using D3D = Microsoft.DirectX.Direct3D;
using IxtaLia;

namespace IxtaLia
{
	/// <summary>DSMesh, Handles mesh creation.</summary>
	public class DSMesh
	{
		/// <summary>Mesh Vertex structure.</summary>
		private struct Vertex
		{
			/// <summary>
			/// Field order must match Format: position, then normal, then one 2D texture
			/// coordinate, 32 bytes in all. Resize relies on this layout when it reads any vertex
			/// buffer whose format is not MeshVertex.Format.
			/// </summary>
			public Vector3 p;
			public Vector3 n;
			public float tu;
			public float tv;
			public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
		}
		/// <summary>Mesh, Mesh Vertex structure.</summary>
		private struct MeshVertex
		{
			/// <summary>
			/// Same layout without texture coordinates, 24 bytes. CreateMeshRectangle writes its
			/// vertices in this format, and Resize compares a mesh's format against it to choose
			/// how to read the buffer.
			/// </summary>
			public Vector3 p;
			public Vector3 n;
			public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
		}
		private const uint m_cNumberVertsX = 32;				// X-axis (Rect).
		private const uint m_cNumberVertsZ = 32;				// Z-axis (Rect).
		/// <summary>
		/// Must equal (m_cNumberVertsX - 1) * (m_cNumberVertsZ - 1) * 2 = 1922, or the buffer sizes
		/// in CreateMeshRectangle no longer match the grid. Times three gives 5766, which still
		/// fits the ushort indices used there.
		/// </summary>
		private const int m_cNumTriangles = 31 * 31 * 2;		// 31 Columns * 31 Rows * 2 Triangles.
		private Mesh m_oMesh;
		private Material[] m_oMeshMaterials;
		private Texture[] m_oMeshTextures;
		private Microsoft.DirectX.Direct3D.Device m_oDevice;
		private Vector3 m_vMeshBounds = new Vector3(0, 0, 0);
		/// <summary>
		/// Starts as Empty, which OnResetDevice ignores, so nothing is rebuilt until a Create or
		/// Load method has run.
		/// </summary>
		private enumMeshType m_nType;
		/// <summary>
		/// Arguments of the last Create or Load call, boxed in that method's parameter order.
		/// OnResetDevice unboxes them with exactly the stored types, so the two must change
		/// together.
		/// </summary>
		private object[] m_oaProperties;
		private enum enumMeshType { Empty = 0, Sphere, Cylinder, Text, Rectangle, Load };
		/// <summary>DSMesh, Constructor.</summary>
		public DSMesh(Microsoft.DirectX.Direct3D.Device oDevice)
		{
			// Only the device is stored and no mesh exists yet. Render before any Create or Load
			// call fails on the null material array and surfaces as the wrapped exception.
			try
			{
				// Store Direct3D device object.
				m_oDevice = oDevice;
				// Initialize Vecors.
				Vector3 vMeshMin = new Vector3(0, 0, 0);
				Vector3 vMeshMax = new Vector3(0, 0, 0);
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.DSMesh Failed.", ex); }
		}
		/// <summary>
		/// Replays the last Create or Load call with its stored arguments, building a new mesh on
		/// m_oDevice. Resize is not recorded, so a rebuilt mesh comes back at its unscaled size.
		/// </summary>
		public void OnResetDevice()
		{
			if(m_nType == enumMeshType.Sphere)
			{
				// The casts match the boxed values stored by the five-parameter CreateMeshSphere:
				// double, int, int, Color, string.
				CreateMeshSphere((double)m_oaProperties[0], (int)m_oaProperties[1], (int)m_oaProperties[2],
					(Color)m_oaProperties[3], (string)m_oaProperties[4]);
			}
			else if(m_nType == enumMeshType.Cylinder)
			{
				CreateMeshCylinder((double)m_oaProperties[0], (double)m_oaProperties[1], (double)m_oaProperties[2],
					(int)m_oaProperties[3], (int)m_oaProperties[4], (Color)m_oaProperties[5],
					(string)m_oaProperties[6]);
			}
			else if(m_nType == enumMeshType.Text)
			{
				CreateMeshText((string)m_oaProperties[0], (int)m_oaProperties[1], (float)m_oaProperties[2],
					(Color)m_oaProperties[3]);
			}
			else if(m_nType == enumMeshType.Rectangle)
			{
				CreateMeshRectangle((double)m_oaProperties[0], (double)m_oaProperties[1], (Color)m_oaProperties[2],
					(string)m_oaProperties[3]);
			}
			else if(m_nType == enumMeshType.Load)
			{
				Load((string)m_oaProperties[0]);
			}
		}
		/// <summary>Mesh, CreateMaterial.</summary>
		private Material CreateMaterial(Color cColor)
		{
			Material oReturnValue;
			try
			{
				// Ambient and diffuse both take the given color, so the surface keeps the same
				// tint under ambient and directional light. Specular, emissive and power stay at
				// the struct's zero defaults.
				oReturnValue = new Material();
				oReturnValue.Ambient = cColor;
				oReturnValue.Diffuse = cColor;
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMaterial Failed.", ex); }
			return oReturnValue;
		}
		/// <summary>Object, Render.</summary>
		public void Render(Matrix matWorld) 
		{
			try
			{
				// The world matrix applies to this draw only and is set back to identity
				// afterwards. Later draws that set no transform of their own are therefore not
				// moved by matWorld.
				m_oDevice.SetTransform(TransformType.World, matWorld);
				Render();
				m_oDevice.SetTransform(TransformType.World, Matrix.Identity);
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.Render Failed.", ex); }
		}
		/// <summary>Object, Render.</summary>
		public void Render() 
		{
			try
			{
				// One subset per material. Material i is bound before DrawSubset(i), along with
				// texture i when a texture array exists; a null entry draws untextured.
				for(int i = 0; i < m_oMeshMaterials.Length; i++)
				{
					m_oDevice.Material = m_oMeshMaterials[i];
					m_oDevice.SetTexture(0, (m_oMeshTextures != null) ? m_oMeshTextures[i] : null);
					m_oMesh.DrawSubset(i);
				}
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.Render Failed.", ex); }
		}
		/// <summary>Mesh, CreateMeshSphere.</summary>
		// Defaults (Radius).
		public void CreateMeshSphere(double nRadius)
		{
			// These overloads fill in 20 slices, 20 stacks, white and no texture, then forward to
			// the five-parameter form, which does the work.
			try { CreateMeshSphere(nRadius, 20, 20, Color.White, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", ex); }
		}
		// Defaults (Radius, Color).
		public void CreateMeshSphere(double nRadius, Color cColor)
		{
			try { CreateMeshSphere(nRadius, 20, 20, cColor, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", ex); }
		}
		// Defaults (Radius, Color, Texture).
		public void CreateMeshSphere(double nRadius, Color cColor, string sTextureFileName)
		{
			try { CreateMeshSphere(nRadius, 20, 20, cColor, sTextureFileName); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", ex); }
		}
		// Radius, Slices, Stacks, Color.
		public void CreateMeshSphere(double nRadius, int nSlices, int nStacks, Color cColor)
		{
			try { CreateMeshSphere(nRadius, nSlices, nStacks, cColor, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", ex); }
		}
		// Radius, Slices, Stacks, Color, Texture File Name.
		public void CreateMeshSphere(double nRadius, int nSlices, int nStacks, Color cColor,
			string sTextureFileName)
		{
			try
			{
				// Type and arguments are recorded before the mesh is built, so a failed build
				// still leaves OnResetDevice set to retry the same call.
				m_nType = enumMeshType.Sphere;
				m_oaProperties = new object[]{nRadius, nSlices, nStacks, cColor, sTextureFileName};
				// Create Mesh.
				m_oMesh = Mesh.Sphere(m_oDevice, (float)nRadius, nSlices, nStacks);
				// Create Mesh Material
				m_oMeshMaterials = new Material[1];
				m_oMeshMaterials[0] = CreateMaterial(cColor);
				// An empty file name means no texture. The array is set to null, so Render binds
				// no texture for the subset.
				if(sTextureFileName.Length > 0)
				{
					m_oMeshTextures = new Texture[1];
					m_oMeshTextures[0] = TextureLoader.FromFile(m_oDevice, sTextureFileName);
				}
				else
				{
					m_oMeshTextures = null;
				}
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshSphere Failed.", ex); }
		}
		/// <summary>Mesh, CreateMeshCylinder.</summary>
		// Bottom Radius, Length
		public void CreateMeshCylinder(double nBottomRadius, double nLength)
		{
			// Top radius 0 makes a cone. These overloads default to 20 slices, 20 stacks, white
			// and no texture.
			try { CreateMeshCylinder(0, nBottomRadius, nLength, 20, 20, Color.White, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", ex); }
		}
		// Bottom Radius, Length, Color
		public void CreateMeshCylinder(double nBottomRadius, double nLength, Color cColor)
		{
			try { CreateMeshCylinder(0, nBottomRadius, nLength, 20, 20, cColor, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", ex); }
		}
		// Top Radius, Bottom Radius, Length, Color
		public void CreateMeshCylinder(double nTopRadius, double nBottomRadius, double nLength, Color cColor)
		{
			try { CreateMeshCylinder(nTopRadius, nBottomRadius, nLength, 20, 20, cColor, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", ex); }
		}
		// Top Radius, Bottom Radius, Length, Color, Texture File Name.
		public void CreateMeshCylinder(double nTopRadius, double nBottomRadius, double nLength, Color cColor,
			string sTextureFileName)
		{
			try { CreateMeshCylinder(nTopRadius, nBottomRadius, nLength, 20, 20, cColor, sTextureFileName); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", ex); }
		}
		// Top Radius, Bottom Radius, Length, Slices, Stacks, Color
		public void CreateMeshCylinder(double nTopRadius, double nBottomRadius, double nLength, int nSlices,
			int nStacks, Color cColor)
		{
			try { CreateMeshCylinder(nTopRadius, nBottomRadius, nLength, nSlices, nStacks, cColor, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", ex); }
		}
		// Radius1, Radius2, Length, Slices, Stacks, Color, Texture File Name.
		public void CreateMeshCylinder(double nTopRadius, double nBottomRadius, double nLength, int nSlices,
			int nStacks, Color cColor, string sTextureFileName)
		{
			try
			{
				m_nType = enumMeshType.Cylinder;
				m_oaProperties = new object[]{nTopRadius, nBottomRadius, nLength,
					nSlices, nStacks, cColor, sTextureFileName};
				// Radii and length are narrowed from double to float for the D3DX call. The
				// material and texture handling matches CreateMeshSphere.
				m_oMesh = Mesh.Cylinder(m_oDevice, (float)nTopRadius, (float)nBottomRadius, (float)nLength , nSlices, nStacks);
				m_oMeshMaterials = new Material[1];
				m_oMeshMaterials[0] = CreateMaterial(cColor);
				if(sTextureFileName.Length > 0)
				{
					m_oMeshTextures = new Texture[1];
					m_oMeshTextures[0] = TextureLoader.FromFile(m_oDevice, sTextureFileName);
				}
				else
				{
					m_oMeshTextures = null;
				}
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshCylinder Failed.", ex); }
		}
		/// <summary>Mesh, CreateMeshText.</summary>
		public void CreateMeshText(string sText, int nFontSize, Color oColor)
		{
			// Default extrusion depth of 0.3.
			CreateMeshText(sText, nFontSize, 0.3f, oColor);
		}
		public void CreateMeshText(string sText, int nFontSize, float nThickness, Color oColor)
		{
			System.Drawing.Font oFont = null;
			GlyphMetricsFloat[] vGlyphs = null;
			m_nType = enumMeshType.Text;
			m_oaProperties = new object[]{sText, nFontSize, nThickness, oColor};
			// The font is Arial at nFontSize points. TextFromFont uses 0.001 as the maximum
			// deviation when flattening glyph outlines and nThickness as the extrusion depth.
			oFont = new System.Drawing.Font("Arial", (float)nFontSize);
			m_oMesh = Mesh.TextFromFont(m_oDevice, oFont, sText, 0.001f, nThickness, out vGlyphs);
			// X and Y come from the glyph metrics. Z is then overwritten with the extrusion depth,
			// since ComputeMeshBounds returns 0 there.
			m_vMeshBounds = ComputeMeshBounds(vGlyphs);
			m_vMeshBounds.Z = nThickness;
			m_oMeshMaterials = new Material[1];
			m_oMeshMaterials[0] = CreateMaterial(oColor);
			// One null texture slot, so Render sets texture 0 to null for the text subset.
			m_oMeshTextures = new Texture[1];
		}
		/// <summary>
		/// Width is the sum of the horizontal advances. Height is the highest glyph box top,
		/// measured from the running vertical advance. Example: two glyphs with CellIncX 0.6 and
		/// 0.5, CellIncY 0, and BlackBoxY 0.7 and 0.72 give (1.1, 0.72, 0).
		/// </summary>
		private Vector3 ComputeMeshBounds(GlyphMetricsFloat[] oaGlyphs)
		{
			float x = 0.0f;
			float y = 0.0f;
			float top = 0.0f;
			float nNewY;
            foreach (GlyphMetricsFloat g in oaGlyphs)
			{
				// Glyphs are sized along the glyph extents rect (BlackBox)
				x += g.CellIncX;
				nNewY = top + g.BlackBoxY;
				if (nNewY > y) 
				{
					y = nNewY;
				}
				top += g.CellIncY;
			}
			float z = 0;
			return new Vector3(x, y, z);
		}
		/// <summary>Mesh, CreateMeshRectangle.</summary>
		// Defaults.
		public void CreateMeshRectangle(double nWidth, double nHeight)
		{
			try { CreateMeshRectangle(nWidth, nHeight, Color.White, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshRectangle Failed.", ex); }
		}
		// Defaults (Width, Height, Color).
		public void CreateMeshRectangle(double nWidth, double nHeight, Color cColor)
		{
			try { CreateMeshRectangle(nWidth, nHeight, cColor, ""); }
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshRectangle Failed.", ex); }
		}
		// Main Method.
		public void CreateMeshRectangle(double nWidth, double nHeight, Color cColor, string sTextureFileName)
		{
			MeshVertex[] vaVertexes;
			// The grid step is a fraction of each side, 1/31, so indices 0 to 31 span 0 to the
			// full width or height. Example: nWidth 10 puts column 3 at x = 10 * 3 / 31 ≈ 0.968.
			float nStepX = 1f / (m_cNumberVertsX - 1);
			float nStepZ = 1f / (m_cNumberVertsZ - 1);
			uint i = 0;
			try
			{
				m_nType = enumMeshType.Rectangle;
				m_oaProperties = new object[]{nWidth, nHeight, cColor, sTextureFileName};
				// Options 0 gives 16-bit indices, matching the ushort lock below. Each triangle
				// gets its own three vertices, 5766 in all, so shared corners stay duplicated
				// until WeldVertices merges them.
				m_oMesh = new Mesh(m_cNumTriangles, m_cNumTriangles*3, 0,
					MeshVertex.Format, m_oDevice);
				vaVertexes = (MeshVertex[])m_oMesh.LockVertexBuffer(typeof(MeshVertex),
					LockFlags.None, m_cNumTriangles*3);
				// Each cell from (n, m) to (n+1, m+1) lies in the XZ plane at Y = 0. It becomes
				// two triangles that share the diagonal from A at (n, m) to C at (n+1, m+1), and
				// every normal is +Y.
				for(uint m = 0; m < m_cNumberVertsZ-1; m++)
				{
					for(uint n = 0; n < m_cNumberVertsX-1; n++)
					{
						#region (01) A - B - C
						// A.
						vaVertexes[i].p = new Vector3((float)nWidth * n * nStepX, 0.0f, (float)nHeight * m * nStepZ);
						vaVertexes[i].n = new Vector3(0.0f, 1.0f, 0.0f);
						i++;
						// B.
						vaVertexes[i].p = new Vector3((float)nWidth * n * nStepX, 0.0f, (float)nHeight * (m + 1) * nStepZ);
						vaVertexes[i].n = new Vector3(0.0f, 1.0f, 0.0f);
						i++;
						// C.
						vaVertexes[i].p = new Vector3((float)nWidth * (n + 1) * nStepX, 0.0f, (float)nHeight * (m + 1) * nStepZ);
						vaVertexes[i].n = new Vector3(0.0f, 1.0f, 0.0f);
						i++;
						#endregion
						#region (02) A - C - B
						// A.
						vaVertexes[i].p = new Vector3((float)nWidth * n * nStepX, 0.0f, (float)nHeight * m * nStepZ);
						vaVertexes[i].n = new Vector3(0.0f, 1.0f, 0.0f);
						i++;
						// C.
						vaVertexes[i].p = new Vector3((float)nWidth * (n + 1) * nStepX, 0.0f, (float)nHeight * (m + 1) * nStepZ);
						vaVertexes[i].n = new Vector3(0.0f, 1.0f, 0.0f);
						i++;
						// B.
						vaVertexes[i].p = new Vector3((float)nWidth * (n + 1) * nStepX, 0.0f, (float)nHeight * m * nStepZ);
						vaVertexes[i].n = new Vector3(0.0f, 1.0f, 0.0f);
						i++;
						#endregion
					} // Next
				} // Next
				m_oMesh.UnlockVertexBuffer();
				{
					ushort[] pIndexData;
					pIndexData = (ushort[])m_oMesh.LockIndexBuffer(typeof(ushort), LockFlags.None, m_cNumTriangles*3);
					// Indices run in order: triangle k uses vertices 3k, 3k+1 and 3k+2, matching
					// the order they were written above.
					for(ushort v = 0; v < (m_cNumTriangles*3); v++)
					{
						pIndexData[v] = v;
					} // Next
					m_oMesh.UnlockIndexBuffer();
					int[] adjacency = new int[m_cNumTriangles*3];
					WeldEpsilons wldEpsilons = new WeldEpsilons();
					// Adjacency is built first, treating vertices within 0.01 of each other as
					// shared, and both the weld and the optimize step use it. Optimize returns a
					// new compacted, cache-ordered mesh, which replaces m_oMesh.
					m_oMesh.GenerateAdjacency(0.01f, adjacency);
					m_oMesh.WeldVertices(WeldEpsilonsFlags.WeldAll, wldEpsilons, adjacency);
					m_oMesh = m_oMesh.Optimize(MeshFlags.OptimizeCompact | MeshFlags.OptimizeVertexCache |
						MeshFlags.VbWriteOnly | MeshFlags.VbDynamic, adjacency);
					m_oMeshMaterials = new Material[1];
					m_oMeshMaterials[0] = CreateMaterial(cColor);
					if(sTextureFileName.Length > 0)
					{
						m_oMeshTextures = new Texture[1];
						m_oMeshTextures[0] = TextureLoader.FromFile(m_oDevice, sTextureFileName);
					}
					else
					{
						m_oMeshTextures = null;
					}
				}
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.CreateMeshRectangle Failed.", ex); }
		}
		/// <summary>Mesh, Load.</summary>
		public void Load(string sMeshFileName)
		{
			string sPath = "";
			int nStartPos = -1;
			ExtendedMaterial[] mtrMaterials = null;
			try
			{
				// Load the object from the file.
				m_nType = enumMeshType.Load;
				m_oaProperties = new object[]{sMeshFileName};
				// The mesh is loaded into system memory. mtrMaterials receives one entry per
				// subset, each with a material and an optional texture file name.
				m_oMesh = Mesh.FromFile(sMeshFileName, MeshFlags.SystemMemory, m_oDevice, out mtrMaterials);
				// Strip off the file name then add paths if needed.
				nStartPos = sMeshFileName.LastIndexOf("\\");
				// Texture names resolve against the mesh file's folder, including its trailing
				// backslash. With no backslash, LastIndexOf gives -1 and Substring(0, 0) gives an
				// empty prefix, so names are used as stored.
				sPath = sMeshFileName.Substring(0, nStartPos + 1);
				// Load the textures.
				m_oMeshTextures = null;
				if(m_oMeshTextures == null)
				{
					m_oMeshTextures = new Texture[mtrMaterials.Length];
					m_oMeshMaterials = new Material[mtrMaterials.Length];
					for(int i = 0; i < mtrMaterials.Length; i++)
					{
						m_oMeshMaterials[i] = mtrMaterials[i].Material3D;
						// Ambient copies diffuse, so the loaded material answers ambient light
						// with its own color.
						m_oMeshMaterials[i].Ambient = m_oMeshMaterials[i].Diffuse;
						// A material without a texture name leaves a null slot, which Render binds
						// as no texture.
						if(mtrMaterials[i].TextureFilename != null)
						{
							m_oMeshTextures[i] = TextureLoader.FromFile(m_oDevice, sPath + mtrMaterials[i].TextureFilename );
						}
					}
				}
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.Load Failed.", ex); }
		}
		/// <summary>Mesh, Resize.</summary>
		public void Resize(double nResize)
		{
			// Position-and-normal meshes are read through the MeshVertex layout, others through the
			// Vertex layout, which holds position, normal and one texture coordinate. Only positions
			// are scaled; normals keep unit length.
			VertexBuffer vbVertexBuffer = m_oMesh.VertexBuffer;
			DSMesh.Vertex[] pVertices = null;
			DSMesh.Vertex v = new IxtaLia.DSMesh.Vertex();
			int nTotalVertices = m_oMesh.NumberVertices;
			int nBytes = System.Runtime.InteropServices.Marshal.SizeOf(v);
			int nNumOfVertices = 0;
			int j;
			try
			{
				// Meshes in the MeshVertex format, such as the rectangle grid, are scaled in one
				// lock that covers every vertex.
				if(m_oMesh.VertexFormat == MeshVertex.Format)
				{
					MeshVertex[] paMeshVertices = (MeshVertex[])vbVertexBuffer.Lock(
						0, typeof(MeshVertex), LockFlags.None, m_oMesh.NumberVertices);
					for(j = 0; j < paMeshVertices.Length; j++)
					{
						paMeshVertices[j].p.Multiply((float)nResize);
					} // Next
					vbVertexBuffer.Unlock();
					return;
				}
				// All other meshes are read through the Vertex layout. The first lock starts at
				// offset 0 and covers all vertices, so one pass does the work. Example: for 100
				// vertices, nNumOfVertices becomes 100 and the loop ends.
				while(nNumOfVertices < (m_oMesh.NumberVertices))
				{
					pVertices = (DSMesh.Vertex[])vbVertexBuffer.Lock(
						nBytes * nNumOfVertices, typeof(Vertex), LockFlags.None, nTotalVertices);
					for(j = 0; j < pVertices.Length; j++)
					{
						// Normals are renormalized and positions are multiplied by nResize. For
						// example, nResize 2 moves (1, 0, 3) to (2, 0, 6).
						pVertices[j].n.Normalize();
						pVertices[j].p.Multiply((float)nResize);
					} // Next
					vbVertexBuffer.Unlock();
					nNumOfVertices += nTotalVertices;
					if((nNumOfVertices + nTotalVertices) > m_oMesh.NumberVertices)
					{
						nTotalVertices = nNumOfVertices + nTotalVertices - m_oMesh.NumberVertices;
					}
				} // End While.
			}
			catch (System.Exception ex) { throw new Exception("IxtaLia.DSMesh.Resize Failed.", ex); }
		}

		#region "Public Mesh Properties."

		/// <summary>
		/// Only text meshes have bounds, set in CreateMeshText. Every other mesh type, Empty
		/// included, throws.
		/// </summary>
		public Vector3 MeshBounds
		{
			get
			{
				if(m_nType == enumMeshType.Text)
				{
					return m_vMeshBounds;
				}
				else
				{
					throw new System.Exception("MeshBounds are not implimented yet for this mesh type.");
				}
			}
		}
		#endregion
	}
}
