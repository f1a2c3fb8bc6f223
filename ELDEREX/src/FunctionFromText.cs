using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ELDEREX
{

    /// <summary>
    /// Parses a formula string once into a list of stack operations in reverse Polish order. Each
    /// Evaluate call then just runs that list.
    /// </summary>
    public class FunctionFromText
    {

        #region attributes

        /// <summary>
        /// the equation to be evaluated ie "a*sin(x) + b*cos(y)"
        /// </summary>
        private readonly string equation;

        /// <summary>
        /// the variables names taken from the equation string
        /// </summary>
        private readonly List<string> lst_variablesName;

        /// <summary>
        ///  the variable Values
        /// </summary>
        private readonly double[] tab_variablesValue;

        /// <summary>
        /// the tolerance for comparison between 2 floating point number
        /// </summary>
        private readonly double tolerance;

        /// <summary>
        /// An array use to evaluate the equation a more efficient way
        /// </summary>
        private double[] tab_StackOfNumbers;

        /// <summary>
        /// List of token, used ot constructe the function
        /// </summary>
        private FunctionTokenList tokenList;

        /// <summary>
        /// Built once by TextToRPNList. Every Evaluate overload runs this same list.
        /// </summary>
        private List<FunctionOperationOnStack> lst_operationsOnStack;

        #endregion attributes

        #region static

        /// <summary>
        /// Find the solution of an equation. Warning : the function defined by the string equation must be monotonic on this interval---
        /// for now, only works on function with one variable
        /// </summary>
        /// <param name="equation">Equation define by a mathematical string ie "a*sin(x) + b*cos(y)"</param>
        /// <param name="arg_variableName"> variable on which we will solve the equation</param>
        /// <param name="arg_xmin">  minimal x value</param>
        /// <param name="arg_xmax">  maximal x value</param>
        /// <param name="arg_tolerance">precision on the solution</param>
        /// <param name="arg_nmax">max number of iteration</param>
        /// <returns>Value of the variable when the solution of the equation is found</returns>
        public static double SolverMonotonicOneVariable(string equation, string arg_variableName, double arg_xmin, double arg_xmax, double arg_tolerance, int arg_nmax)
        {
            // NaN is returned when the end values have the same sign or are zero, or when the
            // tolerance is not reached within arg_nmax steps.
            double variableValueSolution = double.NaN; // find solution, it is stored here...

            #region dichotomic search

            double xMin = arg_xmin;
            double xMax = arg_xmax;

            FunctionFromText eq = new FunctionFromText(equation, new List<string> { arg_variableName });

            double a = xMin;
            double b = xMax;
            double valueA = (double)eq.Evaluate(a);
            double valueB = (double)eq.Evaluate(b);
            // Bisection needs a sign change across the interval. A root exactly at an end makes
            // the product 0, so the search is skipped and NaN is returned.
            if ((valueA * valueB) < 0) //check if is really monote on the initial range
            {
                // Each step halves the interval. For example, an interval of width 1 shrinks below
                // 0.001 in about 10 steps.
                double c = (a + b) / 2.0;
                double valueC = (double)eq.Evaluate(c); //evaluation of my function at point c.

                // Stops when |f(c)| is within tolerance. The test is on the function value, not on
                // the interval width.
                for (int iteration = 0; (Math.Abs(valueC) > arg_tolerance) && (iteration < arg_nmax); iteration++)
                {
                    if (valueA * valueC > 0) //test if the function at a and at c has the same sign
                    {
                        a = c; valueA = valueC;
                    }
                    else
                    {
                        // valueB is never read again, so it does not need to follow b.
                        b = c;
                    }

                    c = (a + b) / 2;
                    valueC = (double)eq.Evaluate(c); //evaluation of my function at point c.
                }
                // The check is needed because the loop may end by hitting the step limit instead
                // of converging.
                if (Math.Abs(valueC) <= arg_tolerance)
                {
                    variableValueSolution = c;
                }
            }

            #endregion dichotomic search

            return variableValueSolution;
        }

        #endregion static

        #region constructors

        /// <summary>
        /// Constructor for one variable function defined in the millieu x
        /// </summary>
        /// <param name="arg_equation">the equation</param>
        public FunctionFromText(string arg_equation)
        {
            this.equation = arg_equation;
            this.lst_variablesName = new List<string>();
            this.tab_variablesValue = null;

            this.tolerance = 0.000000000001;
            // The evaluation stack holds up to 100 values. A formula whose RPN keeps more operands
            // pending than this overflows the array.
            this.tab_StackOfNumbers = new double[100];

            // Parsing runs in the constructor, so malformed text fails here and not at evaluation
            // time.
            TextToRPNList();
        }

        /// <summary>
        /// Constructor for function with variables
        /// </summary>
        /// <param name="arg_equation">the equation</param>
        /// <param name="arg_lst_variablesNames">the set of variables (the list's order is very important)</param>
        public FunctionFromText(string arg_equation, List<string> arg_lst_variablesNames)
        {
            this.equation = arg_equation;
            this.lst_variablesName = new List<string>();
            this.lst_variablesName.AddRange(arg_lst_variablesNames);
            // One slot per variable, in the order given. Variable tokens map to these indices.
            this.tab_variablesValue = new double[arg_lst_variablesNames.Count];

            this.tolerance = 0.000000000001;
            this.tab_StackOfNumbers = new double[100];

            TextToRPNList();
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// evaluate the expression, there is no variable in it
        /// </summary>
        /// <returns>evaluation of the function</returns>
        public double Evaluate()
        {
            // Uses the shared stack buffer, so this overload is not reentrant across threads.
            int indexOnStack = 0;
            foreach (FunctionOperationOnStack functionOperationOnStack in lst_operationsOnStack)
            {
                functionOperationOnStack.StackOperation(ref tab_StackOfNumbers, tab_variablesValue, ref indexOnStack, tolerance);
            }
            // After a well-formed RPN run, the single result is left in slot 0.
            return tab_StackOfNumbers[0];
        }

        /// <summary>
        /// evaluate an expression with one variable
        /// </summary>
        /// <param name="arg_x">variable value</param>
        /// <returns> evaluation result</returns>
        public double Evaluate(double arg_x)
        {
            // Writes slot 0 of the shared array. This throws if the instance was built without
            // variables, because that array is null.
            tab_variablesValue[0] = arg_x;
            int indexOnStack = 0;
            foreach (FunctionOperationOnStack functionOperationOnStack in lst_operationsOnStack)
            {
                functionOperationOnStack.StackOperation(ref tab_StackOfNumbers, tab_variablesValue, ref indexOnStack, tolerance);
            }
            return tab_StackOfNumbers[0];
        }











        public double Evaluate(Point3d pt)
        {
            return Evaluate(pt.X, pt.Y, pt.Z);
        }

        /// <summary>
        /// evaluate an expression with 3 variables
        /// </summary>
        /// <param name="arg_x">x variable value</param>
        /// <param name="arg_y">y variable value</param>
        /// <param name="arg_z">z variable value</param>
        /// <returns>evaluation of the function</returns>
        public double Evaluate(double arg_x, double arg_y, double arg_z)
        {
            // Uses local arrays instead of the shared fields, so concurrent calls do not overwrite
            // each other's state. At least 3 variable names are needed, or the index writes throw.
            double[] tabVariablesValue = new double[tab_variablesValue.Length];
            tabVariablesValue[0] = arg_x;
            tabVariablesValue[1] = arg_y;
            tabVariablesValue[2] = arg_z;

            int indexOnStack = 0;
            double[] tabStackOfNumbers = new double[100];
            foreach (FunctionOperationOnStack functionOperationOnStack in lst_operationsOnStack)
            {
                functionOperationOnStack.StackOperation(ref tabStackOfNumbers, tabVariablesValue, ref indexOnStack, tolerance);
            }
            return tabStackOfNumbers[0];
        }



        /// <summary>
        /// evaluate an expression with 7 variables
        /// </summary>
        /// <param name="arg_x">x variable value</param>
        /// <param name="arg_y">y variable value</param>
        /// <param name="arg_z">z variable value</param>
        /// <param name="arg_u">u variable value</param>
        /// <param name="arg_v">v variable value</param>
        /// <param name="arg_w">w variable value</param>
        /// <param name="arg_t">t variable value</param>
        /// <returns>evaluation of the function</returns>
        public double Evaluate(double arg_x, double arg_y, double arg_z, double arg_u, double arg_v, double arg_w, double arg_t)
        {
            // At least 7 variable names are needed, or the index writes throw.
            double[] tabVariablesValue = new double[tab_variablesValue.Length];
            tabVariablesValue[0] = arg_x;
            tabVariablesValue[1] = arg_y;
            tabVariablesValue[2] = arg_z;
            tabVariablesValue[3] = arg_u;
            tabVariablesValue[4] = arg_v;
            tabVariablesValue[5] = arg_w;
            tabVariablesValue[6] = arg_t;

            int indexOnStack = 0;
            double[] tabStackOfNumbers = new double[100];
            foreach (FunctionOperationOnStack functionOperationOnStack in lst_operationsOnStack)
            {
                functionOperationOnStack.StackOperation(ref tabStackOfNumbers, tabVariablesValue, ref indexOnStack, tolerance);
            }
            return tabStackOfNumbers[0];
        }


        /// <summary>
        /// convert the text to a list of operations in reverse polish notation
        /// </summary>
        private void TextToRPNList()
        {
            //preprocess stage: remove spaces
            string equationCurated = equation.Replace(" ", "");

            //preprocess stage: remove Math.
            equationCurated = equationCurated.Replace("Math.", "");

            //preprocess stage:
            equationCurated = equationCurated.Replace(",", ";").Replace("[", "(").Replace("]", ")").Replace("{", "(").Replace("}", ")");

            tokenList = new FunctionTokenList(equationCurated);

            #region function tokens

            // functions whose names contain the names of the following ones
            Regex regex_functionName_withOutVariable = new Regex(@"asin\(|acos\(|atan\(|sinh\(|sinhc\(|cosh\(|tanh\(|min\(|max\(|mod\(|si\(|log10\(|sqrt\(|not\(",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // Names like asin, sinh, log10 and sqrt must be tokenised before sin, log and sqr.
            // Otherwise a shorter name would claim their text.
            tokenList.ApplyRegex(regex_functionName_withOutVariable, TokenType.Function, lst_variablesName);

            // function with variables
            // this regex contains all functions names for a function that take more than zero variableident ie : x=3*cos(2), it finds cos
            // careful the first regex has to 'swallow' the second ;)
            Regex regex_functionName_with_Variables = new Regex(@"cos\(|sin\(|sinc\(|tan\(|exp\(|sqr\(|ln\(|log\(|pow\(|if\(|abs\(|trunc\(|ceil\(|floor\(|hyp\(|hypot\(|hypoth\(|atan2\(",
                 RegexOptions.Compiled | RegexOptions.IgnoreCase);
            tokenList.ApplyRegex(regex_functionName_with_Variables, TokenType.Function, lst_variablesName);

            // constants
            Regex regex_constant = new Regex(@"[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // Constants are matched before variables. A variable name containing digits may
            // therefore be partly taken as a number.
            tokenList.ApplyRegex(regex_constant, TokenType.Constant, lst_variablesName);

            // operations
            Regex regex_operators = new Regex(@"\+|-|\*|\/|>=|<=|\^|%", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // Two-character comparisons are matched before the single-character set. This keeps
            // ">=" from splitting into ">" and "=".
            tokenList.ApplyRegex(regex_operators, TokenType.Operation, lst_variablesName);

            // test
            Regex regex_operators_test = new Regex(@"[<|>|=]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // Inside brackets, '|' is a literal, so a lone '|' is also treated as an operation.
            tokenList.ApplyRegex(regex_operators_test, TokenType.Operation, lst_variablesName);

            // parentheses
            Regex regex_parenthesisOpen = new Regex(@"[(|{]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            tokenList.ApplyRegex(regex_parenthesisOpen, TokenType.ParenthesisOpen, lst_variablesName);
            Regex regex_parenthesisClose = new Regex(@"[)|}]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            tokenList.ApplyRegex(regex_parenthesisClose, TokenType.ParenthesisClose, lst_variablesName);

            // variables
            if (lst_variablesName.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < lst_variablesName.Count; i++)
                {
                    sb.Append(lst_variablesName[i]);
                    if (i < lst_variablesName.Count - 1)
                    {
                        sb.Append(@"|");
                    }
                }
                // The variable names are joined as regex alternatives without escaping, so names
                // with regex metacharacters change the pattern. Earlier names win when one name is
                // a prefix of another.
                Regex regex_variable = new Regex(sb.ToString(), RegexOptions.Compiled);
                tokenList.ApplyRegex(regex_variable, TokenType.Variable, lst_variablesName);
            }

            // Separation
            Regex regex_separation = new Regex(@";", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            tokenList.ApplyRegex(regex_separation, TokenType.Separation, lst_variablesName);

            #endregion function tokens

            //Check for unknown tokens
            tokenList.CureTokenList();

            //Check for parenthesis , unknow tokens and Operation order
            //if there is an error it may generates an exception
            tokenList.TestForErrors();

            //get the operations
            lst_operationsOnStack = tokenList.GetRPNOperations();
        }

        #endregion methods

    }
}
