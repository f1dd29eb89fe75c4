/*
 * Holds one bonus row read by CSV deserialization, mapping the Id, Duration and DescriptionKey
 * columns onto fields.
 */
using BrareLix.Tools;
using System.Runtime.Serialization;


[CSVSerializable(',', ';')]
public class BonusDefinition
{
    [DataMember(Name = "Id")]
    public string id;

    [DataMember(Name = "Duration")]
    public int durationInSeconds;

    [DataMember(Name = "DescriptionKey")]
    public string description_key;
}
