/*
 * Represents one piece of a math expression, either raw text not yet classified or a token
 * classified as a constant, variable, operator, function, separator or parenthesis. A classified
 * token records how it changes parenthesis depth, its priority, how many operands it takes, and
 * the stack operation that evaluates it. ApplyRegex cuts an unclassified fragment into classified
 * matches and the unclassified text around them, so a fragment can be passed through one regex
 * after another. The evaluation methods work on a shared double array in which indexOnStack points
 * one past the top value: binary ones fold the top two values into one, If folds three, and unary
 * ones rewrite the top value in place.
 */
namespace ELDEREX
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Holds both the token's classification and, as instance methods, every arithmetic and logical
	/// operation that a classified token can attach as its stack operation.
	/// </summary>
	public class FunctionTokenMatch
	{
		public bool IsMatch { get; set; }
		public TokenType TokenType { get; set; }
		public string Value { get; set; }

		/// <summary>
		/// Not assigned anywhere in this class.
		/// </summary>
		public int RealLevel;
		/// <summary>
		/// Change in parenthesis depth: 1 for "(" and for function tokens (whose text ends in "("),
		/// -1 for ")", and 0 for everything else.
		/// </summary>
		public int Level;
		/// <summary>
		/// Smaller numbers are assigned to tighter-binding operators: "^" gets 1, "*" and "/" get
		/// 2, "+", "-" and "%" get 3, comparisons get 4, and parentheses and functions get 10.
		/// </summary>
		public int Priority;
		/// <summary>
		/// Number of stack values the operation consumes: 0 for constants and variables, 1 or 2 for
		/// most functions, 2 for every operator, 3 for if/si.
		/// </summary>
		public int ParameterNumber;

		/// <summary>
		/// Null for separators, parentheses, unknown operators or functions, and variables whose
		/// name is not in the list.
		/// </summary>
		public FunctionOperationOnStack operationOnStack;

		/// <summary>
		/// Creates an unclassified fragment. ApplyRegex uses it for text that lies between or
		/// around regex matches.
		/// </summary>
		public FunctionTokenMatch(string arg_txt)
		{
			this.IsMatch = false;
			this.TokenType = TokenType.NotDefined;
			this.Value = arg_txt;
		}

		/// <summary>
		/// Creates a classified token and sets its level, priority, parameter count and stack
		/// operation from its type and text. Token types not listed in the switch keep zero fields
		/// and a null operation.
		/// </summary>
		public FunctionTokenMatch(TokenType arg_tokenType, string arg_txt, List<string> arg_lst_variablesNames)
		{
			this.IsMatch = true;
			this.TokenType = arg_tokenType;
			this.Value = arg_txt;

			int defaultPriority = 10;
			switch (arg_tokenType)
			{
				default: break;

				case TokenType.Constant:
					double val = 0;
					// If parsing fails, TryParse sets val to 0, so malformed numeric text becomes
					// the constant 0 instead of throwing. The invariant culture means "." is
					// always the decimal separator.
					double.TryParse(arg_txt, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
					this.SetPriorityLevelParameters(0, 0, 0, new FunctionOperationOnStackConstant(val));
					break;

				case TokenType.Variable:
					// The variable is identified by its position in the names list, and the first
					// exact, case-sensitive match wins. With names ["x","y"], the text "y" gets
					// index 1; an unknown name leaves the operation null.
					for (int i = 0; i < arg_lst_variablesNames.Count; i++)
					{
						if (arg_txt.Equals(arg_lst_variablesNames[i]))
						{
							this.SetPriorityLevelParameters(0, 3, 0, new FunctionOperationOnStackVariable(i));
							break;
						}
					}
					break;

				case TokenType.Operation:
					this.SetPriorityLevelParametersOperation();
					break;

				case TokenType.Function:
					this.SetPriorityLevelParametersFunction();
					break;

				case TokenType.Separation:
					// A separator gets no operation and takes no operands. It only carries a
					// priority of 3.
					this.SetPriorityLevelParameters(0, 3, 0, null);
					break;

				case TokenType.ParenthesisOpen:
					// Opening and closing parentheses differ only in the sign of their level
					// change.
					this.SetPriorityLevelParameters(1, defaultPriority, 0, null);
					break;

				case TokenType.ParenthesisClose:
					this.SetPriorityLevelParameters(-1, defaultPriority, 0, null);
					break;
			}
		}

		private void SetPriorityLevelParameters(int arg_level, int arg_priority, int arg_paramNumber, FunctionOperationOnStack arg_operationOnStack)
		{
			this.Level = arg_level;
			this.Priority = arg_priority;
			this.ParameterNumber = arg_paramNumber;
			this.operationOnStack = arg_operationOnStack;
		}

		/// <summary>
		/// Maps operator text to its operation. An operator missing from the switch keeps Level,
		/// Priority and ParameterNumber at 0 and a null operation.
		/// </summary>
		private void SetPriorityLevelParametersOperation()
		{
			switch (this.Value)
			{
				case "+":
					SetPriorityLevelParameters(0, 3, 2, new FunctionOperationOnStackFunction(Plus));
					break;
				case "-":
					SetPriorityLevelParameters(0, 3, 2, new FunctionOperationOnStackFunction(Minus));
					break;
				case "*":
					SetPriorityLevelParameters(0, 2, 2, new FunctionOperationOnStackFunction(Multiply));
					break;
				case "/":
					SetPriorityLevelParameters(0, 2, 2, new FunctionOperationOnStackFunction(Divide));
					break;
				case "%":
					SetPriorityLevelParameters(0, 3, 2, new FunctionOperationOnStackFunction(Modulo));
					break;
				case "^":
					SetPriorityLevelParameters(0, 1, 2, new FunctionOperationOnStackFunction(Pow));
					break;
				case "<":
					SetPriorityLevelParameters(0, 4, 2, new FunctionOperationOnStackFunction(Inf));
					break;
				case "<=":
					SetPriorityLevelParameters(0, 4, 2, new FunctionOperationOnStackFunction(InfEquals));
					break;
				case ">":
					SetPriorityLevelParameters(0, 4, 2, new FunctionOperationOnStackFunction(Sup));
					break;
				case ">=":
					SetPriorityLevelParameters(0, 4, 2, new FunctionOperationOnStackFunction(SupEquals));
					break;
				case "=":
					// The delegate conversion selects the Equals overload whose signature matches
					// the stack operation, which is the tolerance comparison defined below, not
					// object.Equals.
					SetPriorityLevelParameters(0, 4, 2, new FunctionOperationOnStackFunction(this.Equals));
					break;
			}
		}

		/// <summary>
		/// Function tokens include their opening parenthesis, which is why each gets level 1 like
		/// "(". Several names map to the same operation: ln/log, ceil/ceiling, si/if, and
		/// hypoth/hypot/hyp.
		/// </summary>
		private void SetPriorityLevelParametersFunction()
		{
			int defaultPriority = 10;

			// Lower-casing makes function names case-insensitive, so "SIN(" and "sin(" select the
			// same operation.
			string value = this.Value.ToLower(CultureInfo.CurrentCulture);
			switch (value)
			{
				case "sin(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Sin));
					break;
				case "sinc(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Sinc));
					break;
				case "cos(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Cos));
					break;
				case "tan(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Tan));
					break;
				case "sinh(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Sinh));
					break;
				case "sinhc(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Sinhc));
					break;
				case "cosh(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Cosh));
					break;
				case "tanh(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Tanh));
					break;
				case "not(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Not));
					break;
				case "asin(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Asin));
					break;
				case "acos(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Acos));
					break;
				case "atan(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Atan));
					break;
				case "exp(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Exp));
					break;
				case "sqrt(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Sqrt));
					break;
				// Both "ln(" and "log(" give the natural logarithm. Base 10 is only available as
				// "log10(".
				case "ln(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Log));
					break;
				case "log(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Log));
					break;
				case "log10(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Log10));
					break;
				case "abs(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Abs));
					break;
				case "trunc(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Trunc));
					break;
				case "ceil(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Ceil));
					break;
				case "ceiling(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Ceil));
					break;
				case "floor(":
					SetPriorityLevelParameters(1, defaultPriority, 1, new FunctionOperationOnStackFunction(Floor));
					break;
				case "min(":
					SetPriorityLevelParameters(1, defaultPriority, 2, new FunctionOperationOnStackFunction(Min));
					break;
				case "max(":
					SetPriorityLevelParameters(1, defaultPriority, 2, new FunctionOperationOnStackFunction(Max));
					break;
				case "mod(":
					SetPriorityLevelParameters(1, defaultPriority, 2, new FunctionOperationOnStackFunction(Mod));
					break;
				case "pow(":
					SetPriorityLevelParameters(1, defaultPriority, 2, new FunctionOperationOnStackFunction(Pow));
					break;
				case "si(":
					// Takes three parameters, in the order (condition, value-if-true,
					// value-if-false), as consumed by If.
					SetPriorityLevelParameters(1, defaultPriority, 3, new FunctionOperationOnStackFunction(If));
					break;
				case "if(":
					SetPriorityLevelParameters(1, defaultPriority, 3, new FunctionOperationOnStackFunction(If));
					break;
				case "hypoth(":
					SetPriorityLevelParameters(1, defaultPriority, 2, new FunctionOperationOnStackFunction(Hypoth));
					break;
				case "hypot(":
					SetPriorityLevelParameters(1, defaultPriority, 2, new FunctionOperationOnStackFunction(Hypoth));
					break;
				case "hyp(":
					SetPriorityLevelParameters(1, defaultPriority, 2, new FunctionOperationOnStackFunction(Hypoth));
					break;
				case "atan2(":
					SetPriorityLevelParameters(1, defaultPriority, 2, new FunctionOperationOnStackFunction(Atan2));
					break;
			}
		}

		/// <summary>
		/// Splits this fragment's text by the regex and returns the pieces in their original order.
		/// Matches become tokens of the given type, and any non-empty text before, between or after
		/// them becomes an unclassified fragment. For "2+x*3" with a digit regex, the result is
		/// [Constant "2", raw "+x*", Constant "3"]. IsMatch is not checked, so a token that is
		/// already classified would be split again as well.
		/// </summary>
		public List<FunctionTokenMatch> ApplyRegex(Regex arg_regex, TokenType arg_tokenType, List<string> arg_lst_variablesNames)
		{
			List<FunctionTokenMatch> result = new List<FunctionTokenMatch>();

			MatchCollection matches = arg_regex.Matches(this.Value);

			if (matches.Count > 0)
			{
				// Leading text before the first match. It is skipped when the match starts at
				// index 0.
				if (matches[0].Groups[0].Index > 0)
				{
					result.Add(new FunctionTokenMatch(this.Value.Substring(0, matches[0].Groups[0].Index)));
				}

				for (int i = 0; i < matches.Count; i++)
				{
					Match match = matches[i];
					if (match.Success)
					{
						if (i > 0)
						{
							// a is where the previous match ends and b is where this one starts.
							// In the example above, a=1 and b=4 give the gap "+x*"; adjacent
							// matches give a==b and add no empty fragment.
							int a = matches[i - 1].Groups[0].Index + matches[i - 1].Groups[0].Length;
							int b = match.Groups[0].Index;
							if (a < b)
							{
								result.Add(new FunctionTokenMatch(this.Value.Substring(a, b - a)));
							}
						}

						result.Add(new FunctionTokenMatch(arg_tokenType, match.Groups[0].Value, arg_lst_variablesNames));
					}
				}

				// Trailing text after the last match. In the example, the last match ends at 5,
				// which equals the length, so nothing is added.
				int lastIndexMatch = matches[matches.Count - 1].Groups[0].Index + matches[matches.Count - 1].Groups[0].Length;
				if (lastIndexMatch < this.Value.Length)
				{
					result.Add(new FunctionTokenMatch(this.Value.Substring(lastIndexMatch, this.Value.Length - lastIndexMatch)));
				}
			}
			else
			{
				// With no match, the list holds this same instance rather than a copy, so the
				// caller can keep passing it on to the next regex.
				result.Add(this);
			}

			return result;
		}

		/// <summary>
		/// Binary operations take the second-from-top value as the left operand and the top as the
		/// right. They store the result in the left slot and pop one. For the stack [5, 2] with
		/// index 2, the result is [7] with index 1. Every stack operation returns 1.
		/// </summary>
		public int Plus(ref double[]  arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] += arg_tabStacks[indexOnStack - 1];
			indexOnStack--;
			return 1;
		}

		/// <summary>
		/// The order matters: the top is subtracted from the value below it, so the stack [5, 2]
		/// gives 3.
		/// </summary>
		public int Minus(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] -= arg_tabStacks[indexOnStack - 1];
			indexOnStack--;
			return 1;
		}

		public int Multiply(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] *= arg_tabStacks[indexOnStack - 1];
			indexOnStack--;
			return 1;
		}

		/// <summary>
		/// Double division does not throw; dividing by 0 gives an infinity or NaN, which then flows
		/// into later operations.
		/// </summary>
		public int Divide(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] /= arg_tabStacks[indexOnStack - 1];
			indexOnStack--;
			return 1;
		}

		/// <summary>
		/// The C# double remainder keeps the sign of the dividend, so -7 % 3 gives -1.
		/// </summary>
		public int Modulo(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] %= arg_tabStacks[indexOnStack - 1];
			indexOnStack--;
			return 1;
		}

		public int Sin(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Sin(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		/// <summary>
		/// The else branch handles the removable singularity at 0 by returning the limit 1. Only 0
		/// and ±double.Epsilon take that branch; any larger magnitude is divided directly.
		/// </summary>
		public int Sinc(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (Math.Abs(arg_tabStacks[indexOnStack - 1]) > double.Epsilon)
			{
				arg_tabStacks[indexOnStack - 1] = Math.Sin(arg_tabStacks[indexOnStack - 1]) / arg_tabStacks[indexOnStack - 1];
			}
			else
			{
				arg_tabStacks[indexOnStack - 1] = 1;
			}

			return 1;
		}

		public int Cos(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Cos(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Tan(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Tan(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Asin(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Asin(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Acos(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Acos(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Atan(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Atan(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Sinh(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Sinh(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Sinhc(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (Math.Abs(arg_tabStacks[indexOnStack - 1]) > double.Epsilon)
			{
				arg_tabStacks[indexOnStack - 1] = Math.Sinh(arg_tabStacks[indexOnStack - 1]) / arg_tabStacks[indexOnStack - 1];
			}
			else
			{
				arg_tabStacks[indexOnStack - 1] = 1;
			}

			return 1;
		}

		public int Cosh(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Cosh(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Tanh(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Tanh(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		/// <summary>
		/// Logical negation that treats values below 0.5 as false. 0 and 0.3 give 1, and 1 and 0.7
		/// give 0; NaN fails the comparison and gives 0.
		/// </summary>
		public int Not(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (arg_tabStacks[indexOnStack - 1] < 0.5)
			{
				arg_tabStacks[indexOnStack - 1] = 1;
			}
			else
			{
				arg_tabStacks[indexOnStack - 1] = 0;
			}

			return 1;
		}

		public int Exp(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Exp(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Log(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Log(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Log10(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Log10(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		/// <summary>
		/// Shared by "^" and "pow(". The value below the top is the base and the top is the
		/// exponent, so the stack [2, 3] gives 8.
		/// </summary>
		public int Pow(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] = Math.Pow(arg_tabStacks[indexOnStack - 2], arg_tabStacks[indexOnStack - 1]);
			indexOnStack--;
			return 1;
		}

		public int Sqrt(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Sqrt(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Abs(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Abs(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Trunc(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Truncate(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Ceil(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Ceiling(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		public int Floor(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 1] = Math.Floor(arg_tabStacks[indexOnStack - 1]);
			return 1;
		}

		/// <summary>
		/// Gives the same result as Modulo, but is reached through the "mod(" function form.
		/// </summary>
		public int Mod(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] = arg_tabStacks[indexOnStack - 2] % arg_tabStacks[indexOnStack - 1];
			indexOnStack--;
			return 1;
		}

		public int Min(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] = Math.Min(arg_tabStacks[indexOnStack - 2], arg_tabStacks[indexOnStack - 1]);
			indexOnStack--;
			return 1;
		}

		public int Max(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] = Math.Max(arg_tabStacks[indexOnStack - 2], arg_tabStacks[indexOnStack - 1]);
			indexOnStack--;
			return 1;
		}

		/// <summary>
		/// The Euclidean norm of the top two values. The stack [3, 4] gives 5.
		/// </summary>
		public int Hypoth(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] = Math.Sqrt(arg_tabStacks[indexOnStack - 2] * arg_tabStacks[indexOnStack - 2] +
											  arg_tabStacks[indexOnStack - 1] * arg_tabStacks[indexOnStack - 1]);
			indexOnStack--;
			return 1;
		}

		/// <summary>
		/// The value below the top is the y argument and the top is the x argument of Math.Atan2,
		/// matching the call atan2(y, x).
		/// </summary>
		public int Atan2(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			arg_tabStacks[indexOnStack - 2] = Math.Atan2(arg_tabStacks[indexOnStack - 2], arg_tabStacks[indexOnStack - 1]);
			indexOnStack--;
			return 1;
		}

		/// <summary>
		/// The stack holds [condition, ifTrue, ifFalse], with the top being ifFalse. A condition
		/// whose magnitude is below the tolerance counts as false. For [0, 5, 7] with tolerance
		/// 1e-9, the result is 7; for [1, 5, 7], it is 5. The result replaces the condition slot,
		/// and two values are popped.
		/// </summary>
		public int If(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (Math.Abs(arg_tabStacks[indexOnStack - 3]) < tolerance)
			{
				arg_tabStacks[indexOnStack - 3] = arg_tabStacks[indexOnStack - 1];
			}
			else
			{
				arg_tabStacks[indexOnStack - 3] = arg_tabStacks[indexOnStack - 2];
			}

			indexOnStack -= 2;
			return 1;
		}

		/// <summary>
		/// All four ordering comparisons test the value below the top against the top, then write
		/// 1.0 or 0.0 and pop one. Any comparison that involves NaN gives 0.0.
		/// </summary>
		public int Sup(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (arg_tabStacks[indexOnStack - 2] > arg_tabStacks[indexOnStack - 1])
			{
				arg_tabStacks[indexOnStack - 2] = 1.0;
			}
			else
			{
				arg_tabStacks[indexOnStack - 2] = 0.0;
			}

			indexOnStack--;
			return 1;
		}

		public int SupEquals(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (arg_tabStacks[indexOnStack - 2] >= arg_tabStacks[indexOnStack - 1])
			{
				arg_tabStacks[indexOnStack - 2] = 1.0;
			}
			else
			{
				arg_tabStacks[indexOnStack - 2] = 0.0;
			}

			indexOnStack--;
			return 1;
		}

		public int Inf(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (arg_tabStacks[indexOnStack - 2] < arg_tabStacks[indexOnStack - 1])
			{
				arg_tabStacks[indexOnStack - 2] = 1.0;
			}
			else
			{
				arg_tabStacks[indexOnStack - 2] = 0.0;
			}

			indexOnStack--;
			return 1;
		}

		public int InfEquals(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (arg_tabStacks[indexOnStack - 2] <= arg_tabStacks[indexOnStack - 1])
			{
				arg_tabStacks[indexOnStack - 2] = 1.0;
			}
			else
			{
				arg_tabStacks[indexOnStack - 2] = 0.0;
			}

			indexOnStack--;
			return 1;
		}

		/// <summary>
		/// Equality within a tolerance. For [1.0, 1.0000001] with tolerance 1e-6, the result is
		/// 1.0. A tolerance of 0 makes every comparison give 0.0, since the absolute difference is
		/// never below 0.
		/// </summary>
		public int Equals(ref double[] arg_tabStacks, ref int indexOnStack, double tolerance)
		{
			if (Math.Abs(arg_tabStacks[indexOnStack - 2] - arg_tabStacks[indexOnStack - 1]) < tolerance)
			{
				arg_tabStacks[indexOnStack - 2] = 1.0;
			}
			else
			{
				arg_tabStacks[indexOnStack - 2] = 0.0;
			}

			indexOnStack--;
			return 1;
		}
	}
}
