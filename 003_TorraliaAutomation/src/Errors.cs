/*
 * Builds the exceptions reported while running km3 scripts. Each factory method or property
 * creates a new Exception with a fixed message and a HelpLink made of one documentation base plus
 * a '#' anchor equal to the member's name. ErrorDialog reads that HelpLink for its More Info
 * button. The methods take the values spliced into the message, while the properties need none.
 */
using System;

namespace Torralia.Automation
{
    internal static class Errors
    {
        /// <summary>
        /// Internal so other classes in the namespace can use the value 50000; nothing in this
        /// class reads it.
        /// </summary>
        internal const int INFINITE_LOOP_COUNT = 50000;

        /// <summary>
        /// Private base for every HelpLink; only the anchor after '#' varies per error.
        /// </summary>
        private const string ERROR_DOC = @"http://docs.example/km3/errors.php";

        /// <summary>
        /// Example: Tag "Say" and Amount 3 give "No overload of tag '[Say]' takes 3 parameters."
        /// The brackets are added here, so callers pass the bare tag name.
        /// </summary>
        internal static Exception NoOverloadParams(string Tag, int Amount)
        {
            Exception e = new Exception("No overload of tag '[" + Tag + "]' takes " + Amount.ToString() + " parameters.");
            e.HelpLink = ERROR_DOC + "#NoOverloadParams";
            return e;
        }

        /// <summary>
        /// Example: Parameter 2 gives "Parameter '2' must be passed with the '&amp;' keyword."
        /// </summary>
        internal static Exception ReferencedParameter(int Parameter)
        {
            Exception e = new Exception("Parameter '" + Parameter.ToString() + "' must be passed with the '&' keyword.");
            e.HelpLink = ERROR_DOC + "#ReferencedParameter";
            return e;
        }

        internal static Exception MemberDoesNotExist(string Name)
        {
            Exception e = new Exception("The member '" + Name + "' does not exist in the current context.");
            e.HelpLink = ERROR_DOC + "#MemberDoesNotExist";
            return e;
        }

        /// <summary>
        /// The text goes before " expected." unchanged, so Expression ")" gives ") expected."
        /// </summary>
        internal static Exception Expected(string Expression)
        {
            Exception e = new Exception(Expression + " expected.");
            e.HelpLink = ERROR_DOC + "#Expected";
            return e;
        }

        /// <summary>
        /// A getter rather than a shared field, so every access allocates a fresh Exception and no
        /// stack trace or HelpLink change carries over between throws.
        /// </summary>
        internal static Exception IndexOutOfBounds
        {
            get 
            {
                Exception e = new Exception("Index was outside the bounds of the array.");
                e.HelpLink = ERROR_DOC + "#IndexOutOfBounds";
                return e;
            }
        }

        internal static Exception WrongNumberOfIndices
        {
            get
            {
                Exception e = new Exception("Wrong number of indices in array, expected '1'.");
                e.HelpLink = ERROR_DOC + "#WrongNumberOfIndices";
                return e;
            }
        }

        internal static Exception UnknownError
        {
            get
            {
                Exception e = new Exception("An unknown error occured during the script generating process.");
                e.HelpLink = ERROR_DOC + "#UnknownError";
                return e;
            }
        }

        internal static Exception InvalidTag
        {
            get
            {
                Exception e = new Exception("Invalid tag, variable, or array.");
                e.HelpLink = ERROR_DOC + "#InvalidTag";
                return e;
            }
        }

        /// <summary>
        /// Fixed text that names only '[For]'; it carries no count or location, which km3Exception
        /// adds around it.
        /// </summary>
        internal static Exception InfiniteLoop
        {
            get
            {
                Exception e = new Exception("'[For]' caught in infinite loop.");
                e.HelpLink = ERROR_DOC + "#InfiniteLoop";
                return e;
            }
        }

        internal static Exception InvalidIfClause
        {
            get
            {
                Exception e = new Exception("Invalid 'if' clause used, use 'else if' or 'else'.");
                e.HelpLink = ERROR_DOC + "#InvalidIfClause";
                return e;
            }
        }

        internal static Exception InvalidForExpression
        {
            get
            {
                // The message spells out the three-part form expected of a For header: an
                // assignment, a comparison with a logical operator and an arithmetic step,
                // separated by semicolons.
                Exception e = new Exception("For conditional statements must be in the form '(VariableName = StartValue; VariableName <logical operator> EndValue; VariableName <arithmetic operator> Value)'.");
                e.HelpLink = ERROR_DOC + "#InvalidForExpression";
                return e;
            }
        }

        internal static Exception InvalidBooleanExpression
        {
            get
            {
                Exception e = new Exception("Boolean conditional statements must be in the form '(FirstValue <logical operator> SecondValue)'.");
                e.HelpLink = ERROR_DOC + "#InvalidBooleanExpression";
                return e;
            }
        }

        /// <summary>
        /// Returns a plain Exception, not ArgumentOutOfRangeException, so a catch for the framework
        /// type will not see it; the same holds for IndexOutOfBounds.
        /// </summary>
        internal static Exception ArgumentOutOfRange
        {
            get 
            {
                Exception e = new Exception("Argument out of range.");
                e.HelpLink = ERROR_DOC + "#ArgumentOutOfRange";
                return e;
            }
        }

        /// <summary>
        /// Paired with ImplicitStringToDecimal; the two differ only in the target type named in the
        /// message and in the anchor.
        /// </summary>
        internal static Exception ImplicitStringToInteger
        {
            get
            {
                Exception e = new Exception("Cannot implicitly convert type 'string' to 'integer'.");
                e.HelpLink = ERROR_DOC + "#ImplicitStringToInteger";
                return e;
            }
        }

        internal static Exception ImplicitStringToDecimal
        {
            get
            {
                Exception e = new Exception("Cannot implicitly convert type 'string' to 'decimal'.");
                e.HelpLink = ERROR_DOC + "#ImplicitStringToDecimal";
                return e;
            }
        }

        internal static Exception InvalidLogicalOperator
        {
            get
            {
                Exception e = new Exception("Invalid logical operator.");
                e.HelpLink = ERROR_DOC + "#InvalidLogicalOperator";
                return e;
            }
        }

        internal static Exception InvalidLinePerCharacter
        {
            get
            {
                Exception e = new Exception("Tag invalid when in 'Line Per Character' mode.");
                e.HelpLink = ERROR_DOC + "#InvalidLinePerCharacter";
                return e;
            }
        }

        internal static Exception InvalidProperty
        {
            get
            {
                Exception e = new Exception("Invalid property.");
                e.HelpLink = ERROR_DOC + "#InvalidProperty";
                return e;
            }
        }

        internal static Exception InvalidDivideMode
        {
            get
            {
                Exception e = new Exception("Invalid divide mode.");
                e.HelpLink = ERROR_DOC + "#InvalidDivideMode";
                return e;
            }
        }

        /// <summary>
        /// Generic parse failure with no details; like UnknownError it carries only its anchor.
        /// </summary>
        internal static Exception ParseError
        {
            get
            {
                Exception e = new Exception("An error occured while parsing km3 script.");
                e.HelpLink = ERROR_DOC + "#ParseError";
                return e;
            }
        }
    }
}
