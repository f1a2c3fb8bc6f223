namespace ELDEREX
{


    /// <summary>
    /// Abstract FunctionOperationOnStack
    /// </summary>
    public abstract class FunctionOperationOnStack
    {
        /// <summary>
        /// execute the operation on the stack
        /// </summary>
        /// <param name="arg_tab_stacks">The tab_stacks containing all arguments and results </param>
        /// <param name="arg_tab_variablesValues"> The table containing all variables values and constant that identifies the function</param>
        /// <param name="arg_positionOnStack"> The location on the stack </param>
        /// <param name="tolerance">the tolerance for comparison between 2 floating point number</param>
        /// <returns> The number of operation that are executed</returns>
        public abstract int StackOperation(ref double[] arg_tab_stacks, double[] arg_tab_variablesValues, ref int arg_positionOnStack, double tolerance);
    }

    // === class that computes the functionOperations ===

    /// <summary>
    /// operation to store a variable on the stack
    /// </summary>
    public class FunctionOperationOnStackVariable : FunctionOperationOnStack
    {
        /// <summary>
        /// delegate of an operation on the stack
        /// </summary>
        /// <param name="arg_tab_stacks"> The arrays on which the calcul is done</param>
        /// <param name="indexOnStack">The location on the stack on the function</param>
        /// <param name="tolerance">the tolerance for comparison between 2 floating point number</param>
        /// <returns> The number of operation that are executed</returns>
        public delegate int Function(ref double[] arg_tab_stacks, ref int indexOnStack, double tolerance);

        /// <summary>
        /// the location of the variable in the variables array
        /// </summary>
        private readonly int variable_index;

        /// <summary>
        /// constructor of the class (for a variable)
        /// </summary>
        /// <param name="arg_index">index of the variable in the array</param>
        public FunctionOperationOnStackVariable(int arg_index)
        {
            variable_index = arg_index;
        }

        public override int StackOperation(ref double[] arg_tab_stacks, double[] arg_tab_variablesValues, ref int arg_positionOnStack, double tolerance)
        {
            // Pushes a variable's current value and grows the stack by one.
            arg_tab_stacks[arg_positionOnStack] = arg_tab_variablesValues[variable_index];
            arg_positionOnStack++;
            return 1;
        }
    }

    /// <summary>
    /// operation to store a constant on the stack number
    /// </summary>
    public class FunctionOperationOnStackConstant : FunctionOperationOnStack
    {
        /// <summary>
        /// the value of the constant
        /// </summary>
        private readonly double constant;

        /// <summary>
        /// constructor of the class (for a constant)
        /// </summary>
        /// <param name="arg_constant">constant value</param>
        public FunctionOperationOnStackConstant(double arg_constant)
        {
            constant = arg_constant;
        }

        /// <summary>
        /// compute the operation
        /// </summary>
        public override int StackOperation(ref double[] arg_tab_stacks, double[] arg_tab_variablesValues, ref int arg_positionOnStack, double tolerance)
        {
            // Pushes the stored constant value and grows the stack by one.
            arg_tab_stacks[arg_positionOnStack] = constant;
            arg_positionOnStack++;
            return 1;
        }
    }

    /// <summary>
    /// an operation from a function of another class ie : cos (n°1): exp(n°3)
    /// </summary>
    public class FunctionOperationOnStackFunction : FunctionOperationOnStack
    {


        /// <summary>
        /// constructor for operationOnStackFunction class
        /// </summary>
        /// <param name="arg_delegateFunction">delegate ie pointer of the function to be called, our user function will have to follow the structure of the given delegate </param>
        public FunctionOperationOnStackFunction(Function arg_delegateFunction) => delegateFunction = arg_delegateFunction;

        /// <summary>
        /// overrided method , execute the said function
        /// </summary>
        public override int StackOperation(ref double[] arg_tab_stacks, double[] arg_tab_variablesValues, ref int arg_positionOnStack, double tolerance) => delegateFunction(ref arg_tab_stacks, ref arg_positionOnStack, tolerance);

        /// <summary>
        ///the delegate , it contains method that will manage the operation
        /// </summary>
        /// <param name="arg_tab_stacks">an array storing the variable at different stage of the calcul</param>
        /// <param name="indexOnStack"> an integer corresponding to the location on the stack on the function</param>
        /// <param name="tolerance">the tolerance for comparison between 2 floating point number</param>
        /// <returns> The number of operation that are executed</returns>
        public delegate int Function(ref double[] arg_tab_stacks, ref int indexOnStack, double tolerance);
        /// <summary>
        /// Receives the stack and the position by reference, so the delegate both pops its
        /// arguments and pushes its result.
        /// </summary>
        private readonly Function delegateFunction = null;
    }
}
