/*
 * Holds the route, objects and panoramas of a data set, stored as gzip-compressed JSON.
 */
using System;
using JetBrains.Annotations;
using Mapbox.Json;
using PeldaRia.Maths;
using PeldaRia.Utils;
using UnityEngine;

namespace PeldaRia.AR
{
	/// <summary>
	/// Class describing data about invisible highway
	/// </summary>
	[Serializable]
	public class ARData
	{
		public ARRouteData Route;
		public ARObjectData[] Objects;
		public ARPanoramaData[] Panoramas;

		public ARData()
		{
		}

		/// <summary>
		/// Writing uses fastJSON, while LoadFromByteData reads with JsonUtility and LoadFromFile
		/// with a JsonSerializer plus VectorDataConverter, so each pair must agree on the JSON
		/// shape.
		/// </summary>
		public byte[] SaveToByteData()
		{
			return EncoderUtils.ToGzipBytes(fastJSON.JSON.ToJSON(this));
		}

		public static ARData LoadFromByteData(byte[] data)
		{
			var json = EncoderUtils.UncompressGzipToString(data);
			return JsonUtility.FromJson<ARData>(json);
		}

		public static ARData LoadFromFile(string path)
		{
			var serializer = new JsonSerializer();
			serializer.Converters.Add(new VectorDataConverter());

			// The file is streamed through decompression into the reader without being loaded
			// whole; FileMode.Open throws if the path does not exist.
			using (var file = System.IO.File.Open(path, System.IO.FileMode.Open))
			using (var izip = new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionMode.Decompress))
			using (var sr = new System.IO.StreamReader(izip))
			using (var r = new JsonTextReader(sr))
			{
				return serializer.Deserialize<ARData>(r);
			}
		}
	}
}
