/*
 * Conversion holds a source and a target Unit, the source value, and the converted value and its
 * text. The pair constructor assigns ValueFrom through its setter, so update() runs the native
 * conversion and formatting at once. The ID constructor takes the native results as given and
 * never calls update. ConversionGroup is a header row built on a shared stub Unit with an empty
 * name, and its construction also runs update with a value of 0.
 */
namespace UnitConverter {
    public class Conversion {
        internal Conversion(double valueFrom, UnitPair pair) {
            UnitFrom = pair.UnitFrom;
            UnitTo = pair.UnitTo;
            ValueFrom = valueFrom;
        }

        internal Conversion(string fromId, string toId, string valueStr, 
                            double valueFrom, double value, bool strict) {
            _valueFrom = valueFrom;
            Value = value;
            ValueString = valueStr;
            UnitFrom = Units.getUnit(fromId);
            UnitTo = Units.getUnit(toId);
            IsStrict = strict;
        }

        internal Unit UnitFrom { get; private set; }
        internal Unit UnitTo { get; private set; }
        internal double Value { get; private set; }
        internal string ValueString { get; private set; }
        internal bool IsStrict { get; private set; }
        internal double ValueFrom {
            get { return _valueFrom; }
            set { _valueFrom = value; update(); }
        }

        double _valueFrom;

        internal void update() {
            Value = Units.convert(_valueFrom, UnitFrom, UnitTo);
            ValueString = Units.valueToString(Value, -1, UnitTo.IsCurrency, false);
        }

        public override string ToString() {
            return string.Format("{0} -> {1}", UnitFrom.ID, UnitTo.ID);
        }
    }

    // used to divide values in popup
    public class ConversionGroup : Conversion {
        internal string Name { get; private set; }

        internal ConversionGroup(string groupName) : base(0, new UnitPair(_stub, _stub)) {
            Name = groupName;
        }

        static Unit _stub = new Unit("ConversionGroup.Stub", "", "", "", false);
    }

}
