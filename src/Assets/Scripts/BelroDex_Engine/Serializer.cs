using UnityEngine;
using System.IO;

/// <summary>
/// The ObjectSerializer class will serialize an object to the filesystem.
/// </summary>
public class ObjectSerializer<T> : SingletonWithoutMonoBehaviour<ObjectSerializer<T>> {
	protected System.Runtime.Serialization.IFormatter iformatter;

	/// <summary>
	/// Initializes a new instance of the <see cref="ObjectSerializer"/> class.
	/// </summary>
	public ObjectSerializer() {
		//Init the serializer
		iformatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
	}

	#region Functions
	/// <summary>
	/// Returns default(T) when the file is missing. A stored object of another type makes the cast
	/// throw.
	/// </summary>
	public T GetSerializedObjectFromPath(string filename){
		//return object from file system
		if(File.Exists(filename))
		{
			// The file is opened read-only with FileShare.Read, so other readers can open it at
			// the same time, but writers cannot.
			Stream stream = new FileStream(filename, FileMode.Open,FileAccess.Read,FileShare.Read);
			T obj = (T) iformatter.Deserialize(stream);
			stream.Close();
			return obj;
		}
		return default(T);
	}
	/// <summary>
	/// Resources.Load takes a path relative to a Resources folder, without the file extension. The
	/// asset must be a TextAsset, or null is returned.
	/// </summary>
	public T GetSerializedObjectFromResources(string filename){
		//return object from resources
		TextAsset asset = Resources.Load(filename) as TextAsset;
		if(asset != null){
			Stream stream = new MemoryStream(asset.bytes);
			T obj = (T) iformatter.Deserialize(stream);
			stream.Close();
			return obj;
		}
		return default(T);
	}
	public T GetSerializedObjectFromTextAsset(TextAsset file){
		//return object from loaded documentasset
		if(file != null){
			Stream stream = new MemoryStream(file.bytes);
			T obj = (T) iformatter.Deserialize(stream);
			Debug.Log(typeof(T).ToString());
			stream.Close();
			return obj;
		}
		return default(T);
	}
	
	public void SaveSerializedObjectToPath(T obj,string filename){
		//save object to file system
		Stream stream = new FileStream(filename, FileMode.OpenOrCreate,FileAccess.Write,FileShare.None);
		iformatter.Serialize(stream,obj);
		stream.Close();
		return;
	}

	#region MOBILE_ONLY
	/// <summary>
	/// The returned stream is left positioned at its end. Reset Position to 0 before reading it
	/// back.
	/// </summary>
	public MemoryStream Serialize(T obj){
		MemoryStream stream = new MemoryStream();
		iformatter.Serialize(stream,obj);
		return stream;
	}
	/// <summary>
	/// Reads from the stream's current position, not from its start.
	/// </summary>
	public T Deserialize(MemoryStream stream){
		T obj = (T)iformatter.Deserialize(stream);
		return obj;
	}
	#endregion

	#endregion
}
