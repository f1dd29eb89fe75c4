namespace BrareLix.Model
{
    using System;
    using Controller;
    using Lang;
    using Tools;
#if !NETFX_CORE && !LOW_REFLECTION
    using System.Runtime.Serialization;
#endif

    [Serializable]
    [CSVSerializable(true, 1, new[] { ',' })]
    public class TipDataModel
    {
        private const int FIELD_IN_CSV_COUNT = 5;

        [CSVMultiColumnParsing(new[] { 0, 1, 2 })]//Order is Type + Value + "targetId
        public Condition Condition;

        [CSVColumnIndex(3)]
        [DataMember(Name = "Weight")]
        public int Weight;

        [CSVColumnIndex(4)]
        [DataMember(Name = "LocalizationKey")]
        public string LocalizationKey;

        private string _text;

        public string Text
        {
            get
            {
                if (string.IsNullOrEmpty(this._text))
                {
                    this._text = LocalizationManager.ToLocalized("$" + this.LocalizationKey); 
                }
                return this._text;
            }
        }

        public bool TryDeserialize(string pLine)
        {
            var splitedLines = pLine.Split(';');

            if (this.TryDeserialize_Internal(splitedLines)) return true;

            splitedLines = pLine.Split(',');

            return this.TryDeserialize_Internal(splitedLines);
        }

        private bool TryDeserialize_Internal(string[] pSplitedLine)
        {
            if (pSplitedLine.Length != TipDataModel.FIELD_IN_CSV_COUNT)
            {
                return false;
            }

            ConditionType type;

            try
            {
                type = (ConditionType)Enum.Parse(typeof(ConditionType), pSplitedLine[0], true);
            }
            catch (Exception)
            {
                return false;
            }

            int intHolder;

            if (!int.TryParse(pSplitedLine[1], out intHolder))
            {
                return false;
            }

            this.Condition = new Condition
            {
                Type = type,
                Amount = int.Parse(pSplitedLine[1]),
                TargetId = pSplitedLine[2]
            };

            if (!int.TryParse(pSplitedLine[3], out this.Weight))
            {
                return false;
            }

            this.LocalizationKey = pSplitedLine[4];

            return true;
        }

        public TipDataModel Clone()
        {
            return new TipDataModel
            {
                Condition = this.Condition,
                Weight = this.Weight,
                LocalizationKey = this.LocalizationKey,
                _text = this._text
            };
        }
    }
}
