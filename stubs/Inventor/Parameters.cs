// Stand-in for Autodesk Inventor's API: parameters (model, user, reference, derived) and units of measure.
// Expressions are evaluated for real: numbers with units (mm, cm, m, in, ft, deg, rad, ul), other parameters,
// + - * / ^, parentheses and a few functions. Values are in Inventor's internal units: cm and radians.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    /// <summary>
    /// Parameters keeps one list of the parameters a document holds, and ModelParameters,
    /// UserParameters and ReferenceParameters are filtered views of that list rather than copies;
    /// derived parameters are never stored but are fetched from the part's derived components each
    /// time All runs. Reading a value goes from Parameter.Evaluate to Parameters.Evaluate, then
    /// UnitTable.Evaluate and ExpressionParser, which resolves each name it meets by calling back
    /// into Parameters.Find and the named parameter's own Evaluate. A per-thread set of parameters
    /// being evaluated turns a cycle into an exception instead of endless recursion. A new
    /// expression is evaluated before it is stored, and on failure the old expression is put back.
    /// </summary>
    public enum ParameterTypeEnum
    {
        kModelParameter,
        kUserParameter,
        kReferenceParameter,
        kDerivedParameter
    }

    /// <summary>
    /// Only three members here, unlike Inventor's UnitsTypeEnum, which also lists other length
    /// units such as inches and feet, angle units and more, each with its own fixed numeric value;
    /// any member other than kCentimeterLengthUnits maps to the document's length unit in NameOf.
    /// </summary>
    public enum UnitsTypeEnum
    {
        kCentimeterLengthUnits,
        kMillimeterLengthUnits,
        kDefaultDisplayLengthUnits
    }

    /// <summary>Every parameter of a part or an assembly, 1-based, found by position or name.</summary>
    public partial class Parameters : IEnumerable
    {
        private readonly List<Parameter> _own = new List<Parameter>();

        internal Parameters(ComponentDefinition definition)
        {
            Definition = definition;
            ModelParameters = new ModelParameters(this);
            UserParameters = new UserParameters(this);
            ReferenceParameters = new ReferenceParameters(this);
        }

        internal ComponentDefinition Definition { get; }

        internal _Document Document
        {
            get { return Definition.OwnerDocument; }
        }

        public ModelParameters ModelParameters { get; }

        public UserParameters UserParameters { get; }

        public ReferenceParameters ReferenceParameters { get; }

        public int Count
        {
            get { return All().Count; }
        }

        /// <summary>The parameter at a 1-based position, or of a name.</summary>
        public Parameter this[object Index]
        {
            get { return Pick(All(), Index); }
        }

        public IEnumerator GetEnumerator()
        {
            return All().GetEnumerator();
        }

        /// <summary>Model, reference, derived and user parameters, in that order.</summary>
        internal List<Parameter> All()
        {
            var all = new List<Parameter>();
            all.AddRange(_own.FindAll(p => p.ParameterType == ParameterTypeEnum.kModelParameter));
            all.AddRange(_own.FindAll(p => p.ParameterType == ParameterTypeEnum.kReferenceParameter));
            var part = Definition as PartComponentDefinition;
            if (part != null)
            {
                all.AddRange(part.ReferenceComponents.DerivedParameters());
            }
            all.AddRange(_own.FindAll(p => p.ParameterType == ParameterTypeEnum.kUserParameter));
            return all;
        }

        /// <summary>The model, user and reference parameters the document itself holds (what its file lists).</summary>
        internal List<Parameter> Own
        {
            get { return _own; }
        }

        internal Parameter Find(string name)
        {
            List<Parameter> all = All();
            return all.Find(p => string.Equals(p.Name, name, StringComparison.Ordinal))
                   ?? all.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static Parameter Pick(IList<Parameter> list, object index)
        {
            if (index is int || index is short || index is long)
            {
                int position = Convert.ToInt32(index, CultureInfo.InvariantCulture);
                if (position < 1 || position > list.Count)
                {
                    throw new ArgumentOutOfRangeException("Index", "There are " + list.Count + " parameter(s).");
                }
                return list[position - 1];
            }
            string name = Convert.ToString(index, CultureInfo.InvariantCulture);
            foreach (Parameter parameter in list)
            {
                if (string.Equals(parameter.Name, name, StringComparison.Ordinal))
                {
                    return parameter;
                }
            }
            foreach (Parameter parameter in list)
            {
                if (string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return parameter;
                }
            }
            throw new ArgumentException("No parameter named '" + name + "'.", "Index");
        }

        /// <summary>Adds a parameter the document holds; the name must be new and the expression must evaluate.</summary>
        internal Parameter Add(ParameterTypeEnum type, string name, string expression, string units)
        {
            if (!ExpressionParser.IsName(name))
            {
                throw new ArgumentException("'" + name + "' is not a valid parameter name.", "Name");
            }
            if (Find(name) != null)
            {
                throw new ArgumentException("A parameter named '" + name + "' exists already.", "Name");
            }
            Parameter parameter;
            switch (type)
            {
                case ParameterTypeEnum.kModelParameter: parameter = new ModelParameter(this, name, units); break;
                case ParameterTypeEnum.kReferenceParameter: parameter = new ReferenceParameter(this, name, units); break;
                default: parameter = new UserParameter(this, name, units); break;
            }
            Evaluate(expression, units);
            parameter.SetExpression(expression);
            _own.Add(parameter);
            Document.MarkDirty();
            return parameter;
        }

        /// <summary>Adds a parameter read from the file: kept even when its expression does not evaluate.</summary>
        internal Parameter Load(ParameterTypeEnum type, string name, string expression, string units)
        {
            Parameter parameter;
            switch (type)
            {
                case ParameterTypeEnum.kModelParameter: parameter = new ModelParameter(this, name, units); break;
                case ParameterTypeEnum.kReferenceParameter: parameter = new ReferenceParameter(this, name, units); break;
                default: parameter = new UserParameter(this, name, units); break;
            }
            parameter.SetExpression(expression);
            _own.Add(parameter);
            return parameter;
        }

        internal void Remove(Parameter parameter)
        {
            foreach (Parameter other in All())
            {
                if (!ReferenceEquals(other, parameter) && ExpressionParser.Mentions(other.Expression, parameter.Name))
                {
                    throw new InvalidOperationException("'" + parameter.Name + "' is used by '" + other.Name + "' and cannot be deleted.");
                }
            }
            _own.Remove(parameter);
            Document.MarkDirty();
        }

        /// <summary>The value of an expression in internal units; a plain number counts in the given units.</summary>
        internal double Evaluate(string expression, string units)
        {
            return UnitTable.Evaluate(expression, units, name =>
            {
                Parameter parameter = Find(name);
                return parameter == null ? (Quantity?)null : parameter.AsQuantity();
            });
        }
    }

    /// <summary>The parameters of one kind, 1-based, found by position or name.</summary>
    public abstract partial class ParameterList : IEnumerable
    {
        private readonly ParameterTypeEnum _type;

        internal ParameterList(Parameters owner, ParameterTypeEnum type)
        {
            Owner = owner;
            _type = type;
        }

        internal Parameters Owner { get; }

        public int Count
        {
            get { return Items().Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return Items().GetEnumerator();
        }

        internal List<Parameter> Items()
        {
            return Owner.Own.FindAll(p => p.ParameterType == _type);
        }
    }

    public partial class ModelParameters : ParameterList
    {
        internal ModelParameters(Parameters owner) : base(owner, ParameterTypeEnum.kModelParameter) { }

        public ModelParameter this[object Index]
        {
            get { return (ModelParameter)Parameters.Pick(Items(), Index); }
        }
    }

    public partial class UserParameters : ParameterList
    {
        internal UserParameters(Parameters owner) : base(owner, ParameterTypeEnum.kUserParameter) { }

        public UserParameter this[object Index]
        {
            get { return (UserParameter)Parameters.Pick(Items(), Index); }
        }

        /// <summary>A new user parameter; UnitsSpecifier is a unit name ("mm", "deg", "ul" ...) or a UnitsTypeEnum.</summary>
        public UserParameter AddByExpression(string Name, string Expression, object UnitsSpecifier)
        {
            return (UserParameter)Owner.Add(ParameterTypeEnum.kUserParameter, Name, Expression,
                UnitTable.NameOf(UnitsSpecifier, Owner.Document));
        }
    }

    public partial class ReferenceParameters : ParameterList
    {
        internal ReferenceParameters(Parameters owner) : base(owner, ParameterTypeEnum.kReferenceParameter) { }

        public ReferenceParameter this[object Index]
        {
            get { return (ReferenceParameter)Parameters.Pick(Items(), Index); }
        }

        /// <summary>A new reference parameter (a driven value), in the argument order the add-in calls it with.</summary>
        public ReferenceParameter AddByExpression(string Expression, object UnitsSpecifier, string Name)
        {
            return (ReferenceParameter)Owner.Add(ParameterTypeEnum.kReferenceParameter, Name, Expression,
                UnitTable.NameOf(UnitsSpecifier, Owner.Document));
        }
    }

    /// <summary>One parameter: a name, an expression in units, and its value in internal units (cm, rad).</summary>
    public abstract partial class Parameter
    {
        [ThreadStatic] private static HashSet<Parameter> _evaluating;
        private string _expression;

        internal Parameter(Parameters owner, string name, string units)
        {
            Owner = owner;
            Name = name;
            Units = string.IsNullOrWhiteSpace(units) ? "mm" : units.Trim();
        }

        internal Parameters Owner { get; }

        public string Name { get; }

        /// <summary>The unit the parameter shows its value in: "mm", "deg", "ul" ...</summary>
        public string Units { get; }

        public abstract ParameterTypeEnum ParameterType { get; }

        /// <summary>The expression; a new one must evaluate in the parameter's units.</summary>
        public virtual string Expression
        {
            get { return _expression; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                Owner.Evaluate(value, Units);
                SetExpressionChecked(value);
                Owner.Document.MarkDirty();
            }
        }

        /// <summary>The value in internal units (cm, rad; a plain number for ul). Setting it sets the expression.</summary>
        public virtual object Value
        {
            get { return Evaluate(); }
            set { Expression = UnitTable.Format(Convert.ToDouble(value, CultureInfo.InvariantCulture), Units); }
        }

        /// <summary>The value the model is built with, in internal units.</summary>
        public double ModelValue
        {
            get { return Convert.ToDouble(Value, CultureInfo.InvariantCulture); }
        }

        public virtual void Delete()
        {
            Owner.Remove(this);
        }

        private Tolerance _tolerance;

        /// <summary>The parameter's tolerance: no fit unless one is set (the file gives none).</summary>
        public Tolerance Tolerance
        {
            get { return _tolerance ?? (_tolerance = new Tolerance(() => Owner.Document.MarkDirty())); }
        }

        internal void SetExpression(string expression)
        {
            _expression = expression;
        }

        /// <summary>Refuses an expression that makes the parameter depend on itself.</summary>
        private void SetExpressionChecked(string expression)
        {
            string previous = _expression;
            _expression = expression;
            try
            {
                Evaluate();
            }
            catch (Exception)
            {
                _expression = previous;
                throw;
            }
        }

        internal virtual double Evaluate()
        {
            if (_evaluating == null)
            {
                _evaluating = new HashSet<Parameter>();
            }
            if (!_evaluating.Add(this))
            {
                throw new InvalidOperationException("'" + Name + "' depends on itself.");
            }
            try
            {
                return Owner.Evaluate(_expression ?? string.Empty, Units);
            }
            finally
            {
                _evaluating.Remove(this);
            }
        }

        internal Quantity AsQuantity()
        {
            Quantity unit = UnitTable.Dimensions(Units);
            return new Quantity(Evaluate(), unit.Length, unit.Angle);
        }
    }

    public partial class ModelParameter : Parameter
    {
        internal ModelParameter(Parameters owner, string name, string units) : base(owner, name, units) { }

        public override ParameterTypeEnum ParameterType
        {
            get { return ParameterTypeEnum.kModelParameter; }
        }

        /// <summary>A model parameter belongs to a feature: it cannot be deleted on its own.</summary>
        public override void Delete()
        {
            throw new InvalidOperationException("'" + Name + "' is a model parameter: delete the feature it belongs to.");
        }
    }

    public partial class UserParameter : Parameter
    {
        internal UserParameter(Parameters owner, string name, string units) : base(owner, name, units) { }

        public override ParameterTypeEnum ParameterType
        {
            get { return ParameterTypeEnum.kUserParameter; }
        }
    }

    public partial class ReferenceParameter : Parameter
    {
        internal ReferenceParameter(Parameters owner, string name, string units) : base(owner, name, units) { }

        public override ParameterTypeEnum ParameterType
        {
            get { return ParameterTypeEnum.kReferenceParameter; }
        }
    }

    /// <summary>A parameter a derived component brings in: its value follows the source document's parameter.</summary>
    public partial class DerivedParameter : Parameter
    {
        private readonly DerivedPartComponent _component;

        internal DerivedParameter(Parameters owner, DerivedPartComponent component, string name, string units)
            : base(owner, name, units)
        {
            _component = component;
        }

        public override ParameterTypeEnum ParameterType
        {
            get { return ParameterTypeEnum.kDerivedParameter; }
        }

        /// <summary>The value as an expression in the parameter's units (it cannot be edited here).</summary>
        public override string Expression
        {
            get { return UnitTable.Format(Evaluate(), Units); }
            set { throw new InvalidOperationException("'" + Name + "' is derived from " + _component.SourceName + ": change it there."); }
        }

        public override void Delete()
        {
            throw new InvalidOperationException("'" + Name + "' is derived from " + _component.SourceName + ": exclude it from the derived component.");
        }

        internal override double Evaluate()
        {
            Parameter source = _component.SourceParameter(Name);
            if (source == null)
            {
                throw new InvalidOperationException("'" + Name + "' cannot be read: " + _component.SourceName + " is not available.");
            }
            return source.Evaluate();
        }
    }

    /// <summary>Converts between expressions and values in a document's units (the stand-in shows lengths in mm).</summary>
    public partial class UnitsOfMeasure
    {
        private readonly _Document _document;

        internal UnitsOfMeasure(_Document document)
        {
            _document = document;
        }

        /// <summary>The default length unit of the document.</summary>
        internal string LengthUnitName
        {
            get { return "mm"; }
        }

        /// <summary>The document's length unit: millimetres.</summary>
        public UnitsTypeEnum LengthUnits
        {
            // Fixed at millimetres in this stub, with no setter, whereas Inventor returns the
            // length unit set for the document and lets it be changed; code that reads this will
            // always see millimetres here.
            get { return UnitsTypeEnum.kMillimeterLengthUnits; }
        }

        /// <summary>The value of an expression in internal units (cm, rad); a plain number counts in the given units.</summary>
        public object GetValueFromExpression(string Expression, object UnitsSpecifier)
        {
            string units = UnitTable.NameOf(UnitsSpecifier, _document);
            Parameters parameters = ParametersOf(_document);
            if (parameters != null)
            {
                return parameters.Evaluate(Expression, units);
            }
            return UnitTable.Evaluate(Expression, units, name => null);
        }

        /// <summary>A value in internal units written in the given units, e.g. "12.5 mm".</summary>
        public string GetPreciseStringFromValue(double Value, object UnitsSpecifier)
        {
            return UnitTable.Format(Value, UnitTable.NameOf(UnitsSpecifier, _document));
        }

        private static Parameters ParametersOf(_Document document)
        {
            var part = document as PartDocument;
            if (part != null)
            {
                return part.ComponentDefinition.Parameters;
            }
            var assembly = document as AssemblyDocument;
            return assembly == null ? null : assembly.ComponentDefinition.Parameters;
        }
    }

    /// <summary>A value in internal units with its dimension: lengths to a power, angles to a power.</summary>
    internal partial struct Quantity
    {
        internal Quantity(double value, int length, int angle)
        {
            Value = value;
            Length = length;
            Angle = angle;
        }

        internal double Value { get; }
        internal int Length { get; }
        internal int Angle { get; }

        internal bool Plain
        {
            get { return Length == 0 && Angle == 0; }
        }
    }

    /// <summary>The units the stand-in knows, and evaluation and formatting with them.</summary>
    internal static partial class UnitTable
    {
        internal static bool TryGet(string unit, out double factor, out Quantity dimensions)
        {
            // Only these unit names are known; Inventor also accepts others, such as further
            // length units and compound units like mm^2. Here an unknown name returns false with
            // factor 1 and no dimension, so Factor and Dimensions treat it as a plain number,
            // while Inventor refuses a unit it does not know.
            switch ((unit ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "mm": factor = 0.1; dimensions = new Quantity(0, 1, 0); return true;
                case "cm": factor = 1; dimensions = new Quantity(0, 1, 0); return true;
                case "m": factor = 100; dimensions = new Quantity(0, 1, 0); return true;
                case "in": case "inch": factor = 2.54; dimensions = new Quantity(0, 1, 0); return true;
                case "ft": factor = 30.48; dimensions = new Quantity(0, 1, 0); return true;
                case "deg": factor = Math.PI / 180; dimensions = new Quantity(0, 0, 1); return true;
                case "rad": factor = 1; dimensions = new Quantity(0, 0, 1); return true;
                case "ul": case "": factor = 1; dimensions = new Quantity(0, 0, 0); return true;
                default: factor = 1; dimensions = new Quantity(0, 0, 0); return false;
            }
        }

        /// <summary>The factor to internal units; a unit the stand-in does not know counts as a plain number.</summary>
        internal static double Factor(string unit)
        {
            double factor;
            Quantity dimensions;
            TryGet(unit, out factor, out dimensions);
            return factor;
        }

        internal static Quantity Dimensions(string unit)
        {
            double factor;
            Quantity dimensions;
            TryGet(unit, out factor, out dimensions);
            return dimensions;
        }

        internal static string NameOf(object specifier, _Document document)
        {
            if (specifier == null || specifier == Type.Missing)
            {
                return document.UnitsOfMeasure.LengthUnitName;
            }
            if (specifier is UnitsTypeEnum)
            {
                return (UnitsTypeEnum)specifier == UnitsTypeEnum.kCentimeterLengthUnits
                    ? "cm"
                    : document.UnitsOfMeasure.LengthUnitName;
            }
            string name = Convert.ToString(specifier, CultureInfo.InvariantCulture).Trim();
            return name.Length == 0 ? "ul" : name;
        }

        internal static string Format(double internalValue, string unit)
        {
            string text = (internalValue / Factor(unit)).ToString("0.##########", CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(unit) ? text : text + " " + unit;
        }

        /// <summary>
        /// Evaluates an expression to a value in internal units. A plain number added to a length counts in the
        /// length unit; a result without units counts in the given units; a result in other units is refused.
        /// </summary>
        internal static double Evaluate(string expression, string unit, Func<string, Quantity?> lookup)
        {
            double factor;
            Quantity wanted;
            TryGet(unit, out factor, out wanted);
            double lengthFactor = wanted.Length == 1 ? factor : 0.1;
            Quantity result = ExpressionParser.Parse(expression, lookup, lengthFactor);
            if (result.Length == wanted.Length && result.Angle == wanted.Angle)
            {
                return result.Value;
            }
            if (result.Plain)
            {
                return result.Value * factor;
            }
            throw new ArgumentException("'" + expression + "' does not give a value in " + unit + ".");
        }
    }

    /// <summary>Reads an expression: numbers with units, parameter names, + - * / ^, parentheses, functions.</summary>
    internal sealed partial class ExpressionParser
    {
        private readonly string _text;
        private readonly Func<string, Quantity?> _lookup;
        private readonly double _lengthFactor;
        private int _position;

        private ExpressionParser(string text, Func<string, Quantity?> lookup, double lengthFactor)
        {
            _text = text ?? string.Empty;
            _lookup = lookup;
            _lengthFactor = lengthFactor;
        }

        internal static Quantity Parse(string text, Func<string, Quantity?> lookup, double lengthFactor)
        {
            var parser = new ExpressionParser(text, lookup, lengthFactor);
            parser.Skip();
            if (parser.AtEnd)
            {
                throw new ArgumentException("The expression is empty.");
            }
            Quantity value = parser.Sum();
            parser.Skip();
            if (!parser.AtEnd)
            {
                throw parser.Error("unexpected '" + parser._text[parser._position] + "'");
            }
            return value;
        }

        internal static bool IsName(string name)
        {
            if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
            {
                return false;
            }
            foreach (char c in name)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Whether the expression names the parameter.</summary>
        internal static bool Mentions(string expression, string name)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }
            int i = 0;
            while (i < expression.Length)
            {
                if (char.IsLetter(expression[i]) || expression[i] == '_')
                {
                    int start = i;
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_'))
                    {
                        i++;
                    }
                    if (string.Equals(expression.Substring(start, i - start), name, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
                else if (char.IsDigit(expression[i]) || expression[i] == '.')
                {
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '.'))
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
            return false;
        }

        private bool AtEnd
        {
            get { return _position >= _text.Length; }
        }

        private Quantity Sum()
        {
            Quantity left = Product();
            while (true)
            {
                Skip();
                if (AtEnd || (_text[_position] != '+' && _text[_position] != '-'))
                {
                    return left;
                }
                char op = _text[_position++];
                Quantity right = Product();
                left = Add(left, right, op == '-' ? -1 : 1);
            }
        }

        private Quantity Product()
        {
            Quantity left = Signed();
            while (true)
            {
                Skip();
                if (AtEnd || (_text[_position] != '*' && _text[_position] != '/'))
                {
                    return left;
                }
                char op = _text[_position++];
                Quantity right = Signed();
                if (op == '*')
                {
                    left = new Quantity(left.Value * right.Value, left.Length + right.Length, left.Angle + right.Angle);
                }
                else
                {
                    if (right.Value == 0)
                    {
                        throw Error("division by zero");
                    }
                    left = new Quantity(left.Value / right.Value, left.Length - right.Length, left.Angle - right.Angle);
                }
            }
        }

        private Quantity Signed()
        {
            Skip();
            if (!AtEnd && (_text[_position] == '-' || _text[_position] == '+'))
            {
                bool negative = _text[_position++] == '-';
                Quantity value = Signed();
                return negative ? new Quantity(-value.Value, value.Length, value.Angle) : value;
            }
            return Power();
        }

        private Quantity Power()
        {
            Quantity value = Primary();
            Skip();
            if (!AtEnd && _text[_position] == '^')
            {
                _position++;
                Quantity exponent = Signed();
                if (!exponent.Plain)
                {
                    throw Error("an exponent has no units");
                }
                double n = exponent.Value;
                if (!value.Plain && Math.Abs(n - Math.Round(n)) > 1e-9)
                {
                    throw Error("a value with units takes whole powers only");
                }
                int whole = (int)Math.Round(n);
                return new Quantity(Math.Pow(value.Value, n), value.Length * whole, value.Angle * whole);
            }
            return value;
        }

        private Quantity Primary()
        {
            Skip();
            if (AtEnd)
            {
                throw Error("the expression ends too early");
            }
            char c = _text[_position];
            if (c == '(')
            {
                _position++;
                Quantity inner = Sum();
                Expect(')');
                return inner;
            }
            if (char.IsDigit(c) || c == '.')
            {
                double number = Number();
                int save = _position;
                Skip();
                string word = Word();
                double factor;
                Quantity dimensions;
                if (word != null && UnitTable.TryGet(word, out factor, out dimensions) && !string.Equals(word, "ul", StringComparison.OrdinalIgnoreCase))
                {
                    return new Quantity(number * factor, dimensions.Length, dimensions.Angle);
                }
                if (word != null && string.Equals(word, "ul", StringComparison.OrdinalIgnoreCase))
                {
                    return new Quantity(number, 0, 0);
                }
                _position = save;
                return new Quantity(number, 0, 0);
            }
            if (char.IsLetter(c) || c == '_')
            {
                string name = Word();
                Skip();
                if (!AtEnd && _text[_position] == '(')
                {
                    _position++;
                    Quantity argument = Sum();
                    Expect(')');
                    return Function(name, argument);
                }
                if (string.Equals(name, "PI", StringComparison.OrdinalIgnoreCase))
                {
                    return new Quantity(Math.PI, 0, 0);
                }
                Quantity? value = _lookup == null ? null : _lookup(name);
                if (value == null)
                {
                    throw Error("no parameter named '" + name + "'");
                }
                return value.Value;
            }
            throw Error("unexpected '" + c + "'");
        }

        private Quantity Function(string name, Quantity argument)
        {
            // Only these eight functions are recognised, and any other name raises an error here;
            // Inventor's expressions also accept further functions such as asin, acos, atan, exp
            // and ln.
            switch (name.ToLowerInvariant())
            {
                case "sqrt":
                    if (argument.Length % 2 != 0 || argument.Angle % 2 != 0)
                    {
                        throw Error("sqrt of a value whose units have no square root");
                    }
                    return new Quantity(Math.Sqrt(argument.Value), argument.Length / 2, argument.Angle / 2);
                case "abs": return new Quantity(Math.Abs(argument.Value), argument.Length, argument.Angle);
                case "round": return new Quantity(Math.Round(argument.Value), argument.Length, argument.Angle);
                case "ceil": return new Quantity(Math.Ceiling(argument.Value), argument.Length, argument.Angle);
                case "floor": return new Quantity(Math.Floor(argument.Value), argument.Length, argument.Angle);
                case "sin": return new Quantity(Math.Sin(Angle(argument)), 0, 0);
                case "cos": return new Quantity(Math.Cos(Angle(argument)), 0, 0);
                case "tan": return new Quantity(Math.Tan(Angle(argument)), 0, 0);
                default: throw Error("no function named '" + name + "'");
            }
        }

        private double Angle(Quantity argument)
        {
            if (argument.Length != 0 || argument.Angle > 1)
            {
                throw Error("a trigonometric function takes an angle");
            }
            return argument.Value;
        }

        /// <summary>Adds or subtracts; a plain number next to a length or an angle counts in its unit.</summary>
        private Quantity Add(Quantity left, Quantity right, int sign)
        {
            if (left.Length != right.Length || left.Angle != right.Angle)
            {
                if (left.Plain)
                {
                    left = Promote(left, right);
                }
                else if (right.Plain)
                {
                    right = Promote(right, left);
                }
                else
                {
                    throw Error("values with different units are added");
                }
            }
            return new Quantity(left.Value + sign * right.Value, left.Length, left.Angle);
        }

        private Quantity Promote(Quantity plain, Quantity like)
        {
            if (like.Length == 1 && like.Angle == 0)
            {
                return new Quantity(plain.Value * _lengthFactor, 1, 0);
            }
            if (like.Length == 0 && like.Angle == 1)
            {
                return new Quantity(plain.Value * Math.PI / 180, 0, 1);
            }
            throw Error("values with different units are added");
        }

        private double Number()
        {
            int start = _position;
            while (!AtEnd && (char.IsDigit(_text[_position]) || _text[_position] == '.'))
            {
                _position++;
            }
            if (!AtEnd && (_text[_position] == 'e' || _text[_position] == 'E')
                && _position + 1 < _text.Length
                && (char.IsDigit(_text[_position + 1])
                    || ((_text[_position + 1] == '-' || _text[_position + 1] == '+') && _position + 2 < _text.Length && char.IsDigit(_text[_position + 2]))))
            {
                _position += 2;
                while (!AtEnd && char.IsDigit(_text[_position]))
                {
                    _position++;
                }
            }
            double value;
            if (!double.TryParse(_text.Substring(start, _position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw Error("'" + _text.Substring(start, _position - start) + "' is not a number");
            }
            return value;
        }

        private string Word()
        {
            if (AtEnd || !(char.IsLetter(_text[_position]) || _text[_position] == '_'))
            {
                return null;
            }
            int start = _position;
            while (!AtEnd && (char.IsLetterOrDigit(_text[_position]) || _text[_position] == '_'))
            {
                _position++;
            }
            return _text.Substring(start, _position - start);
        }

        private void Expect(char c)
        {
            Skip();
            if (AtEnd || _text[_position] != c)
            {
                throw Error("'" + c + "' expected");
            }
            _position++;
        }

        private void Skip()
        {
            while (!AtEnd && char.IsWhiteSpace(_text[_position]))
            {
                _position++;
            }
        }

        private ArgumentException Error(string what)
        {
            return new ArgumentException("The expression '" + _text + "' cannot be evaluated: " + what + ".");
        }
    }
}
