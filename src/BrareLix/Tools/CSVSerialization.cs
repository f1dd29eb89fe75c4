using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace BrareLix.Tools
{
	[ComVisible(true)]
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	public class CSVColumnIndexAttribute : Attribute
	{
		public int ColmunIndexInCSV;

		public CSVColumnIndexAttribute(int pColmunIndexInCSV)
		{
			ColmunIndexInCSV = pColmunIndexInCSV;
		}
	}

	[ComVisible(true)]
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	public class CSVMultiColumnParsingAttribute : Attribute
	{
		public int[] ColmunIndexesInCSV;

		public CSVMultiColumnParsingAttribute(params int[] pColmunIndexesInCSV)
		{
			if (pColmunIndexesInCSV == null || pColmunIndexesInCSV.Length <= 1) throw new Exception("[CSVMultiColumnParsingAttribute] This attribute requires at least two indexes to work.");

			ColmunIndexesInCSV = pColmunIndexesInCSV;
		}
	}

	/// <summary>
	/// An attribute to mark a type as CSV serializable.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false, AllowMultiple = false)]
	[ComVisible(true)]
	public class CSVSerializableAttribute : Attribute
	{
		/// <summary>
		/// A value indicating if the Derectlized pType definition structure is implicit and defined via the use of the CSVColumnIndexAttribute.
		/// </summary>
		public bool UseImplicitFieldDefinition;
		/// <summary>
		/// The row index of the line where the readable data structure starts (meaningful only when UseImplicitFieldDefinition == true)
		/// </summary>
		public int StartLineWhenImplicit;
		/// <summary>
		/// An array of different characters to separate multiples columns.
		/// </summary>
		public char[] SeparatingCharacters
		{
			get;
			private set;
		}

		/// <summary>
		/// The default chars.
		/// </summary>
		private readonly char[] _defaultchars = new char[] { ',' };

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pUseImplicitFieldDefinition"></param>
		/// <param name="pStartLineWhenImplicit">The index of the line counting from zero where the data structure definition is defined (meaningful only when UseImplicitFieldDefinition == true)</param>
		/// <param name="pSeparatingCharacters"></param>
		public CSVSerializableAttribute(bool pUseImplicitFieldDefinition, int pStartLineWhenImplicit = 0, params char[] pSeparatingCharacters)
		{
			UseImplicitFieldDefinition = pUseImplicitFieldDefinition;

			/// Set the separation chars.
			SeparatingCharacters = pSeparatingCharacters;
			if (SeparatingCharacters != null && SeparatingCharacters.Length > 0)
			{
				var chars = SeparatingCharacters.ToList();
				chars.RemoveAll(c => c == '\n' || c == '\r' || c == '|');
				SeparatingCharacters = chars.ToArray();
			}
			if (SeparatingCharacters == null || SeparatingCharacters.Length == 0)
			{
				SeparatingCharacters = _defaultchars;
			}

			StartLineWhenImplicit = Math.Max(0, pStartLineWhenImplicit);
		}

		public CSVSerializableAttribute(params char[] pSeparatingCharacters) : this(false, 0, pSeparatingCharacters)
		{
		}
	}

	/// <summary>
	/// CSV Serialisation tool class.
	/// </summary>
	public static class CSVSerialization
	{
		/// <summary>
		/// Deserialize from an pCSV string, to an object. Untyped version.
		/// </summary>
		/// <param name="pType">The object type</param>
		/// <returns></returns>
		public static List<object> Deserialize(string pSerializedData, Type pType)
		{
			List<object> ret = new List<object>();

			var attrs = pType.GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attrs.Length > 0)
			{
				if (((CSVSerializableAttribute)attrs[0]).UseImplicitFieldDefinition)
					ret = DeserializeWithColumnAttribute(pSerializedData, pType);
				else
					ret = DeserializeWithReferenceLine(pSerializedData, pType);
			}

			return ret;
		}

		/// <summary>
		/// Deserialize an pCSV line into an object pType. Untyped version.
		/// </summary>
		/// <param name="pLine"></param>
		/// <param name="pReferenceSplittedLine"></param>
		/// <param name="pType"></param>
		/// <param name="pSeparatingCharacters"></param>
		/// <param name="pReflectionHash"></param>
		/// <returns></returns>
		public static object DeserializeLineWithReferenceLine(string pLine, string[] pReferenceSplittedLine,
			char[] pSeparatingCharacters, Dictionary<string, MemberInfo> pReflectionHash, Type pType)
        {
            var result = Activator.CreateInstance(pType);
			var pointer = result;
			var linedatasplit = pLine.Split(pSeparatingCharacters);

			if (linedatasplit.Length != pReferenceSplittedLine.Length) return result;

			for (int colindex = 0; colindex < pReferenceSplittedLine.Length; ++colindex)
			{
				MemberInfo mem;
				if (!pReflectionHash.TryGetValue(pReferenceSplittedLine[colindex], out mem))
				{
					continue;
				}

				if (mem is PropertyInfo)
				{
					if (!setValueOfProperty(mem, pointer, linedatasplit[colindex])) continue;
				}
				else if (mem is FieldInfo)
				{
					if (!setValueOfField(mem, pointer, linedatasplit[colindex])) continue;
				}

			}

			return result;
		}

		/// <summary>
		/// Deserialize an pCSV line into an object pType. Untyped version.
		/// </summary>
		/// <param name="pLine"></param>
		/// <param name="pReferenceSplittedLine"></param>
		/// <param name="pType"></param>
		/// <returns></returns>
		public static object DeserializeLineWithReferenceLine(string pLine, string[] pReferenceSplittedLine, Type pType)
		{
			var attr = pType.GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attr.Length == 0) return null;

			var chars = ((CSVSerializableAttribute)attr[0]).SeparatingCharacters;

			var hashed = getHashedReflectionOf(pType);

			return DeserializeLineWithReferenceLine(pLine, pReferenceSplittedLine, chars, hashed, pType);
		}

		/// <summary>
		/// Deserialize the pCSV string into an object pType. Networked sent version.
		/// </summary>
		/// <returns></returns>
		private static List<object> DeserializeWithReferenceLine(string pSerializedData, Type pType)
		{
			List<object> ret = null;

			var attrs = pType.GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attrs.Length > 0)
			{
				char[] separatingChars = ((CSVSerializableAttribute)attrs[0]).SeparatingCharacters;
				string[] wholeLines = pSerializedData.Split('\n', '\r');
				wholeLines = wholeLines.Where(line => !string.IsNullOrEmpty(line)).ToArray();

				int dataCount = wholeLines.Length - 1;
				if (dataCount > 0)
				{
					var hashed = getHashedReflectionOf(pType);

					ret = new List<object>(dataCount);

					var referenceline = wholeLines[0].Split(separatingChars);
					for (int i = 1; i < wholeLines.Length; i++)
					{
						var result = DeserializeLineWithReferenceLine(wholeLines[i], referenceline, separatingChars,
							hashed, pType);
						ret.Add(result);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Deserialize an pCSV line into an object T.
		/// </summary>
		/// <param name="pLine"></param>
		/// <param name="pSeparatingCharacters"></param>
		/// <param name="pReflectionArray">The precalculated array of member infos for this object.</param>
		/// <returns></returns>
		public static object DeserializeLineWithColumnAttribute(string pLine, char[] pSeparatingCharacters,
			MemberInfo[] pReflectionArray, Type pType)
		{
			var result = Activator.CreateInstance(pType);
			var pointer = result;
			var linedatasplit = pLine.Split(pSeparatingCharacters);

			if (linedatasplit.Length > pReflectionArray.Length) return result;

			List<int> dejaVuIndexes = new List<int>(linedatasplit.Length);
			for (int index = 0; index < linedatasplit.Length; index++)
			{
				if (dejaVuIndexes.Contains(index)) continue; // We already used this member.

				var memberInf = pReflectionArray[index];
				if (memberInf == null) continue;

				var attrs = memberInf.GetCustomAttributes(typeof(CSVMultiColumnParsingAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					// Case of multiple columns.
					var indexes = ((CSVMultiColumnParsingAttribute)attrs[0]).ColmunIndexesInCSV;
					var splitData = new string[indexes.Length];
					for (int i = 0; i < indexes.Length; i++)
					{
						var idx = indexes[i];
						splitData[i] = idx >= linedatasplit.Length ? "" : linedatasplit[idx];
						dejaVuIndexes.Add(idx);
					}

					if (memberInf.MemberType == MemberTypes.Property)
					{
						var propInfo = memberInf as PropertyInfo;
						if (typeof(IList).IsAssignableFrom(propInfo.PropertyType))
						{// Here we take care of list of declared array type prop
							setValueOfProperty(memberInf, pointer, serializeMultiColumnMember(splitData, propInfo.PropertyType) ?? string.Join("|", splitData));
						}
						else
						{
							var element = deserializeMultiColumnMember(splitData, propInfo.PropertyType);
							propInfo.SetValue(pointer, element, null);
						}
					}
					else if (memberInf.MemberType == MemberTypes.Field)
					{
						var fieldInfo = memberInf as FieldInfo;
						if (typeof(IList).IsAssignableFrom(fieldInfo.FieldType))
						{
							setValueOfField(memberInf, pointer, serializeMultiColumnMember(splitData, fieldInfo.FieldType) ?? string.Join("|", splitData));
						}
						else
						{
							var element = deserializeMultiColumnMember(splitData, fieldInfo.FieldType);
							fieldInfo.SetValue(pointer, element);
						}
					}

				}
				else
				{
					if (memberInf is PropertyInfo)
					{
						if (!setValueOfProperty(memberInf, pointer, linedatasplit[index])) continue;
					}
					else if (memberInf is FieldInfo)
					{
						if (!setValueOfField(memberInf, pointer, linedatasplit[index])) continue;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Deserialize an pCSV line into an object T.
		/// </summary>
		/// <param name="pLine"></param>
		/// <param name="pType"></param>
		/// <returns></returns>
		public static object DeserializeLineWithColumnAttribute(string pLine, Type pType)
		{
			var attr = pType.GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attr.Length == 0) return null;

			var chars = ((CSVSerializableAttribute)attr[0]).SeparatingCharacters;

			var arr = getReflectionArrayOf(pType);

			return DeserializeLineWithColumnAttribute(pLine, chars, arr, pType);
		}


		/// <summary>
		/// Deserialize the pCSV string into an object T, using implicit columns definitions.
		/// </summary>
		/// <returns></returns>
		private static List<object> DeserializeWithColumnAttribute(string pSerializedData, Type pType)
		{
			List<object> ret = new List<object>();

			var attr = pType.GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attr.Length > 0)
			{
				var csvAttr = (CSVSerializableAttribute)attr[0];
				char[] separatingChars = csvAttr.SeparatingCharacters;
				string[] wholeLines = pSerializedData.Split('\n', '\r');
				wholeLines = wholeLines.Where(line => !string.IsNullOrEmpty(line)).ToArray();

				if (wholeLines.Length > 0)
				{
					var reflecs = getReflectionArrayOf(pType);

					for (var li = csvAttr.StartLineWhenImplicit; li < wholeLines.Length; li++)
					{
						var result = DeserializeLineWithColumnAttribute(wholeLines[li], separatingChars, reflecs, pType);
						ret.Add(result);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Deserialize the pCSV string into an object T. Typed version. Networked version.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pSerializedData"></param>
		/// <returns></returns>
		public static List<T> Deserialize<T>(string pSerializedData) where T : new()
		{
			List<T> ret = null;

			var attrs = typeof(T).GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attrs.Length > 0)
			{
				if (((CSVSerializableAttribute)attrs[0]).UseImplicitFieldDefinition)
					ret = DeserializeWithColumnAttribute<T>(pSerializedData);
				else
					ret = DeserializeWithReferenceLine<T>(pSerializedData);
			}

			return ret;
		}

		/// <summary>
		/// Deserialize the pCSV string into an object T. Networked sent version.
		/// </summary>
		/// <typeparam name="T">The object type</typeparam>
		/// <returns></returns>
		private static List<T> DeserializeWithReferenceLine<T>(string pSerializedData) where T : new()
		{
			List<T> ret = null;

			var attrs = typeof(T).GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attrs.Length > 0)
			{
				char[] separatingChars = ((CSVSerializableAttribute)attrs[0]).SeparatingCharacters;
				string[] wholeLines = pSerializedData.Split('\n', '\r');
				wholeLines = wholeLines.Where(line => !string.IsNullOrEmpty(line)).ToArray();

				int dataCount = wholeLines.Length - 1;
				if (dataCount > 0)
				{
					var hashed = getHashedReflectionOf(typeof(T));

					ret = new List<T>(dataCount);

					var referenceline = wholeLines[0].Split(separatingChars);
					for (int i = 1; i < wholeLines.Length; i++)
					{
						var result = DeserializeLineWithReferenceLine<T>(wholeLines[i], referenceline, separatingChars,
							hashed);
						ret.Add(result);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Deserialize the pCSV string into an object T, using implicit columns definitions. Networked version.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static List<T> DeserializeWithColumnAttribute<T>(string pSerializedData) where T : new()
		{
			List<T> ret = null;

			var attr = typeof(T).GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attr.Length > 0)
			{
				var csvAttr = (CSVSerializableAttribute)attr[0];
				char[] separatingChars = csvAttr.SeparatingCharacters;
				string[] wholeLines = pSerializedData.Split('\n', '\r');
				wholeLines = wholeLines.Where(line => !string.IsNullOrEmpty(line)).ToArray();

				if (wholeLines.Length > 0)
				{
					var reflecs = getReflectionArrayOf(typeof(T));

					ret = new List<T>(wholeLines.Length);

					for (var li = csvAttr.StartLineWhenImplicit; li < wholeLines.Length; li++)
					{
						var result = DeserializeLineWithColumnAttribute<T>(wholeLines[li], separatingChars, reflecs);
						ret.Add(result);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Deserialize an pCSV line into an object T. Typed version. No data validity check.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pLine">The line to deserialize to object</param>
		/// <param name="pReferenceSplittedLine">The reference line</param>
		/// <param name="pSeparatingCharacters">Separating characters.</param>
		/// <param name="pReflectionHash">The precalculated member infos of pType</param>
		/// <returns></returns>
		public static T DeserializeLineWithReferenceLine<T>(string pLine, string[] pReferenceSplittedLine,
			char[] pSeparatingCharacters, Dictionary<string, MemberInfo> pReflectionHash) where T : new()
		{
			var result = DeserializeLineWithReferenceLine(pLine, pReferenceSplittedLine, pSeparatingCharacters,
				pReflectionHash, typeof(T));

			return (T)result;
		}

		/// <summary>
		/// Deserialize an pCSV line into an object T. Typed version.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pLine"></param>
		/// <param name="pReferenceSplittedLine"></param>
		/// <returns></returns>
		public static T DeserializeLineWithReferenceLine<T>(string pLine, string[] pReferenceSplittedLine) where T : new()
		{
			var attr = typeof(T).GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attr.Length == 0) return new T();

			var chars = ((CSVSerializableAttribute)attr[0]).SeparatingCharacters;
			var hashed = getHashedReflectionOf(typeof(T));

			return DeserializeLineWithReferenceLine<T>(pLine, pReferenceSplittedLine, chars, hashed);
		}

		/// <summary>
		/// Deserialize an pCSV line into an object T. Typed version. No data validity check.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pLine"></param>
		/// <param name="pSeparatingCharacters"></param>
		/// <param name="pReflectionArray">The precalculated array of member infos for this object.</param>
		/// <returns></returns>
		public static T DeserializeLineWithColumnAttribute<T>(string pLine, char[] pSeparatingCharacters,
			MemberInfo[] pReflectionArray) where T : new()
		{
			var result = DeserializeLineWithColumnAttribute(pLine, pSeparatingCharacters, pReflectionArray, typeof(T));

			return (T)result;
		}

		/// <summary>
		/// Deserialize an pCSV line into an object T. Typed version.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pLine"></param>
		/// <returns></returns>
		public static T DeserializeLineWithColumnAttribute<T>(string pLine) where T : new()
		{
			var attr = typeof(T).GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attr.Length == 0) return new T();

			var chars = ((CSVSerializableAttribute)attr[0]).SeparatingCharacters;

			var arr = getReflectionArrayOf(typeof(T));

			return DeserializeLineWithColumnAttribute<T>(pLine, chars, arr);
		}



		#region Member Serialization utils
		/// <summary>
		/// Deserialize the given member.
		/// </summary>
		/// <param name="pSubMembers">The data of all subitems.</param>
		/// <param name="pMemberType">The type of the concerned member</param>
		/// <returns></returns>
		private static object deserializeMultiColumnMember(string[] pSubMembers, Type pMemberType)
		{
			var linedata = serializeMultiColumnMember(pSubMembers, pMemberType);
			if (linedata == null) return null;

			return DeserializeLineWithColumnAttribute(linedata, pMemberType);
		}

		private static string serializeMultiColumnMember(string[] pSubMembers, Type pMemberType)
		{
			var attrs = pMemberType.GetCustomAttributes(typeof(CSVSerializableAttribute), false);
			if (attrs.Length == 0) return null;

			var csvAttr = (CSVSerializableAttribute)attrs[0];

			var separator = csvAttr.SeparatingCharacters[0];
			var linedata = string.Join(separator.ToString(), pSubMembers);
			return linedata;
		}
		#endregion

		/// <summary>
		/// A method to set a property value from its string representation.
		/// </summary>
		/// <param name="memberInfo"></param>
		/// <param name="pointer"></param>
		/// <param name="serializedValue"></param>
		private static bool setValueOfProperty(MemberInfo memberInfo, object pointer, string serializedValue)
		{
			var pi = (PropertyInfo)memberInfo;
			if (pi == null) return false;

			if (pi.PropertyType != typeof(string))
			{
				if (pi.PropertyType.IsEnum)
				{
					var value = Enum.Parse(pi.PropertyType, serializedValue);
					pi.SetValue(pointer, value, null);
				}
				else if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition().GetInterface(typeof(IList).Name) != null)
				{
					var genArgs = pi.PropertyType.GetGenericArguments();
					if (genArgs == null || genArgs.Length == 0) return false;

					bool isString = genArgs[0] == typeof(string);

					var parseMethod = isString ? null : genArgs[0].GetMethod("Parse", new Type[] { typeof(string) });
					if (!isString && parseMethod == null) return false;

					var splitData = serializedValue.Split('|');
					IList arr = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { genArgs[0] }));
					for (int i = 0; i < splitData.Length; i++)
					{
						var result = isString ? splitData[i] : parseMethod.Invoke(null, new string[] { splitData[i] });
						arr.Add(result);
					}
					pi.SetValue(pointer, arr, null);
				}
				else if (pi.PropertyType.IsArray)
				{
					var genArg = pi.PropertyType.GetElementType();
					if (genArg == null) return false;

					bool isString = genArg == typeof(string);

					var parseMethod = isString ? null : genArg.GetMethod("Parse", new Type[] { typeof(string) });
					if (!isString && parseMethod == null) return false;

					var splitData = serializedValue.Split('|');
					Array arr = Array.CreateInstance(genArg, splitData.Length);
					for (int i = 0; i < splitData.Length; i++)
					{
						var result = isString ? splitData[i] : parseMethod.Invoke(null, new string[] { splitData[i] });
						arr.SetValue(result, i);
					}
					pi.SetValue(pointer, arr, null);
				}
				else
				{
					var parseMethod = pi.PropertyType.GetMethod("Parse", new Type[] { typeof(string) });
					if (parseMethod == null) return false;

					pi.SetValue(pointer, parseMethod.Invoke(null, new string[] { serializedValue }), null);
				}
			}
			else
			{
				pi.SetValue(pointer, serializedValue, null);
			}
			return true;
		}

		/// <summary>
		/// A method to set a value fiel from its string representation.
		/// </summary>
		/// <param name="memberInfo"></param>
		/// <param name="pointer"></param>
		/// <param name="serializedValue"></param>
		private static bool setValueOfField(MemberInfo memberInfo, object pointer, string serializedValue)
		{
			var fi = (FieldInfo)memberInfo;

			if (fi.FieldType != typeof(string))
			{
				if (fi.FieldType.IsEnum)
				{
					var value = Enum.Parse(fi.FieldType, serializedValue);
					fi.SetValue(pointer, value);
				}
				else if (fi.FieldType.IsGenericType && fi.FieldType.GetGenericTypeDefinition().GetInterface(typeof(IList).Name) != null)
				{
					var genArgs = fi.FieldType.GetGenericArguments();
					if (genArgs == null || genArgs.Length == 0) return false;

					bool isString = genArgs[0] == typeof(string);

					var parseMethod = isString ? null : genArgs[0].GetMethod("Parse", new Type[] { typeof(string) });
					if (!isString && parseMethod == null) return false;

					var splitData = serializedValue.Split('|');
					IList arr = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { genArgs[0] }));
					for (int i = 0; i < splitData.Length; i++)
					{
						var result = isString ? splitData[i] : parseMethod.Invoke(null, new string[] { splitData[i] });
						arr.Add(result);
					}
					fi.SetValue(pointer, arr);
				}
				else if (fi.FieldType.IsArray)
				{
					var genArg = fi.FieldType.GetElementType();
					if (genArg == null) return false;

					bool isString = genArg == typeof(string);

					var parseMethod = isString ? null : genArg.GetMethod("Parse", new Type[] { typeof(string) });
					if (!isString && parseMethod == null) return false;

					var splitData = serializedValue.Split('|');
					Array arr = Array.CreateInstance(genArg, splitData.Length);
					for (int i = 0; i < splitData.Length; i++)
					{
						var result = isString ? splitData[i] : parseMethod.Invoke(null, new string[] { splitData[i] });
						arr.SetValue(result, i);
					}
					fi.SetValue(pointer, arr);
				}
				else
				{
					var parseMethod = fi.FieldType.GetMethod("Parse", new Type[] { typeof(string) });
					if (parseMethod == null) return false;

					fi.SetValue(pointer, parseMethod.Invoke(null, new string[] { serializedValue }));
				}
			}
			else
			{
				fi.SetValue(pointer, serializedValue);
			}
			return true;
		}

		private static Dictionary<string, MemberInfo> getHashedReflectionOf(Type pType)
		{
			var result = new Dictionary<string, MemberInfo>();

			var members = pType.GetMembers(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
			foreach (var mi in members)
			{
				if (mi.MemberType != MemberTypes.Field && mi.MemberType != MemberTypes.Property)
				{
					continue;
				}

				var attrs = mi.GetCustomAttributes(typeof(DataMemberAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					result.Add(((DataMemberAttribute)attrs[0]).Name ?? mi.Name, mi);
				}
				else
				{
					result.Add(mi.Name, mi);
				}
			}
			return result;
		}

		private static MemberInfo[] getReflectionArrayOf(Type pType)
		{
			var members = pType.GetMembers(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

			List<MemberInfo> elements = new List<MemberInfo>();
			foreach (var mi in members)
			{
				if (mi.MemberType != MemberTypes.Field && mi.MemberType != MemberTypes.Property)
				{
					continue;
				}

				var attrs = mi.GetCustomAttributes(typeof(CSVColumnIndexAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					// Case of single column.
					var index = ((CSVColumnIndexAttribute)attrs[0]).ColmunIndexInCSV;
					while (elements.Count <= index)
					{
						elements.Add(null);
					}
					if (elements[index] != null) throw new Exception($"[CSVSerialization] The column index {index} declared by {pType}.{mi.Name} is already used by {pType}.{elements[index].Name} !");
					elements[index] = mi;
				}
				else
				{
					attrs = mi.GetCustomAttributes(typeof(CSVMultiColumnParsingAttribute), true);
					if (attrs != null && attrs.Length > 0)
					{
						// Case of multiple columns.
						var indexes = ((CSVMultiColumnParsingAttribute)attrs[0]).ColmunIndexesInCSV;
						foreach (var index in indexes)
						{
							while (elements.Count <= index)
							{
								elements.Add(null);
							}
							if (elements[index] != null) throw new Exception($"[CSVSerialization] The column index {index} declared by {pType}.{mi.Name} is already used by {pType}.{elements[index].Name} !");
							elements[index] = mi;
						}
					}
					else
					{
						//Silently go to option to not include this field.
						continue;
					}
				}
			}
			return elements.ToArray();
		}
	}
}
