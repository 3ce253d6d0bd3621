/*
 * Creates a texture under a fresh GUID name whose options start with source= and the image name.
 * It is defined locally inside a segment when a segment key is given and globally otherwise.
 * Delete undoes it in the same scope, and IsLocal reports which scope applies by checking whether
 * the key is -1.
 */
using System;
using System.Runtime.InteropServices;
using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
	public class Texture
	{
		/// <summary>
		/// A value of -1 means global; the public constructors leave it at -1, while the internal
		/// ones take a segment key.
		/// </summary>
		private long _segkey = -1;

		private string _name;
		private string _options;

		internal Texture(long key, string imageName, string options)
		{
			_segkey = key;
			Init(imageName, options);
		}

		internal Texture(long key, Image image, string options)
		{
			_segkey = key;
			// Only the image's name is used, as the texture source.
			Init(image.Name, options);
		}

		public Texture(string imageName, string options)
		{
			Init(imageName, options);
		}

		public Texture(string imageName)
		{
			Init(imageName, null);
		}

		public Texture(Image image, string options)
		{
			_segkey = -1;
			Init(image.Name, options);
		}

		public Texture(Image image)
		{
			_segkey = -1;
			Init(image.Name, null);
		}

		private void Init(string imageName, string options)
		{
			// Every Init call creates a new name, so two textures made from the same image never
			// share a name.
			_name = Guid.NewGuid().ToString("N");
			// For example, image "wood" with options "scale=2" gives "source=wood, scale=2", while
			// null or empty options leave just "source=wood".
			_options = $"source={imageName}";
			if (!string.IsNullOrEmpty(options))
				_options += $", {options}";

			// Each constructor sets the key before calling Init, because this test reads it to
			// choose between local and global.
			if (_segkey != -1)
			{
				// define a local texture
				HPInvoke.HC_Open_Segment_By_Key(_segkey);
				using (var optionString = new StringPtr(_options))
				using (var nameString = new StringPtr(_name))
					HPInvoke.HC_Define_Local_Texture(nameString.ToCharPointer(), optionString.ToCharPointer());
				HPInvoke.HC_Close_Segment();
			}
			else
			{
				// define a global (database) texture
				using (var optionString = new StringPtr(_options))
				using (var nameString = new StringPtr(_name))
					HPInvoke.HC_Define_Texture(nameString.ToCharPointer(), optionString.ToCharPointer());
			}
		}

		public string Name { get { return _name; } }
		public string Options { get { return _options; } }

		public bool IsLocal() { return (_segkey != -1); }

		public void Delete()
		{
			// The same key test as Init is used here, so the texture is undefined in the scope
			// where it was defined.
			if (_segkey != -1)
			{
				HPInvoke.HC_Open_Segment_By_Key(_segkey);
				using (var nameString = new StringPtr(_name))
					HPInvoke.HC_UnDefine_Local_Texture(nameString.ToCharPointer());
				HPInvoke.HC_Close_Segment();
			}
			else
			{
				using (var nameString = new StringPtr(_name))
					HPInvoke.HC_UnDefine_Texture(nameString.ToCharPointer());
			}
		}
	}
}
