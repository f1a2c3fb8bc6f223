/*
 * Turns a function string into a token list and then into reverse Polish (postfix) order. The
 * constructor stores the whole text as one token, and repeated ApplyRegex calls split the
 * unmatched pieces into typed tokens. CureTokenList then folds unary signs into constants and
 * variables. ToRPN validates the tokens and converts them with an operator stack driven by each
 * token's Priority and a running depth summed from Level. ToRPN clears and rebuilds lst_tokensRPN
 * and lst_operationsBuffer each time; GetRPNList and GetRPNOperations call it themselves, while
 * RPN_Text, ToStringRPN and TestForErrorsRPN only read what the last ToRPN left.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ELDEREX
{
    public class FunctionTokenList
    {
        /// <summary>
        /// Tokens in source order. It starts as a single token for the whole text, and ApplyRegex
        /// and CureTokenList replace its contents in place.
        /// </summary>
        private readonly List<FunctionTokenMatch> lst_tokens;
        /// <summary>
        /// Postfix output of ToRPN. It is cleared at the start of every ToRPN, so it holds only the
        /// last conversion.
        /// </summary>
        private readonly List<FunctionTokenMatch> lst_tokensRPN;
        /// <summary>
        /// Operator stack used by ToRPN, with its last element as the top. Parenthesis tokens are
        /// pushed here but are never copied to the output.
        /// </summary>
        private readonly List<FunctionTokenMatch> lst_operationsBuffer;

        public FunctionTokenList(string arg_function)
        {
            lst_tokens = new List<FunctionTokenMatch>();
            lst_tokensRPN = new List<FunctionTokenMatch>();
            lst_operationsBuffer = new List<FunctionTokenMatch>();
            // This seed token holds the full input text, which the regex passes then split into
            // pieces.
            lst_tokens.Add(new FunctionTokenMatch(arg_function));
        }

        /// <summary>
        /// Runs one pattern over every token that is still unmatched and replaces each with the
        /// list its own ApplyRegex returns. Matched tokens are copied through unchanged, so once a
        /// pattern has claimed some text, later patterns leave it alone; the order of calls
        /// therefore decides precedence between patterns.
        /// </summary>
        public void ApplyRegex(Regex arg_regex, TokenType arg_tokenType, List<string> arg_lst_variablesNames)
        {
            // A separate list is built because adding to lst_tokens while enumerating it would
            // throw.
            List<FunctionTokenMatch> tmp = new List<FunctionTokenMatch>();
            foreach (FunctionTokenMatch lst_token in lst_tokens)
            {
                if (!lst_token.IsMatch)
                {
                    tmp.AddRange(lst_token.ApplyRegex(arg_regex, arg_tokenType, arg_lst_variablesNames));
                }
                else
                {
                    tmp.Add(lst_token);
                }
            }
            lst_tokens.Clear();
            lst_tokens.AddRange(tmp);
        }

        /// <summary>
        /// Folds unary signs by scanning from the end and looking at the one or two tokens before
        /// the current one. A + or - before a constant counts as unary when it is the first token
        /// or follows a function, operation, opening parenthesis or separator; it is then merged
        /// into the constant. A unary - before a variable is rewritten as a multiplication by -1.
        /// Tokens are collected in reverse and flipped at the end.
        /// </summary>
        public void CureTokenList()
        {
            List<FunctionTokenMatch> tmp = new List<FunctionTokenMatch>();
            // Scanning backward lets i-- skip a sign token once it has been absorbed; tokenNext is
            // lst_tokens[i - 1], the token before this one in source order.
            for (int i = lst_tokens.Count - 1; i >= 0; i--)
            {
                FunctionTokenMatch token = lst_tokens[i];

                if (i > 0)
                {
                    FunctionTokenMatch tokenNext = lst_tokens[i - 1];
                    if (token.TokenType == TokenType.Constant)
                    {
                        if (tokenNext.TokenType == TokenType.Operation)
                        {
                            if (tokenNext.Value.Equals("-") || tokenNext.Value.Equals("+"))
                            {
                                if (i > 1)
                                {
                                    FunctionTokenMatch tokenNext2 = lst_tokens[i - 2];
                                    if (tokenNext2.TokenType == TokenType.Function || tokenNext2.TokenType == TokenType.Operation || tokenNext2.TokenType == TokenType.ParenthesisOpen || tokenNext2.TokenType == TokenType.Separation)
                                    {
                                        // Example: the tokens (, -, 3 become (, "-3", and "-3"
                                        // parses to -3.0. The invariant culture keeps '.' as the
                                        // decimal separator on any machine locale. If TryParse
                                        // fails, numberMember is 0, so the constant evaluates to
                                        // 0.
                                        token.Value = tokenNext.Value + token.Value;
                                        double numberMember = 0.0;
                                        double.TryParse(token.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out numberMember);
                                        token.operationOnStack = new FunctionOperationOnStackConstant(numberMember);
                                        tmp.Add(token);
                                        // Skips the sign token so that it is not copied into tmp.
                                        i--;
                                    }
                                    else
                                    {
                                        // The sign follows some other token type, so it stays a
                                        // binary operator and is copied when the loop reaches it.
                                        tmp.Add(token);
                                    }
                                }
                                else
                                {
                                    // With i == 1 the sign is the first token of the list, which
                                    // makes it unary.
                                    token.Value = tokenNext.Value + token.Value;
                                    double numberMember = 0.0;
                                    double.TryParse(token.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out numberMember);
                                    token.operationOnStack = new FunctionOperationOnStackConstant(numberMember);
                                    tmp.Add(token);
                                    i--;
                                }
                            }
                            else
                            {
                                tmp.Add(token);
                            }
                        }
                        else
                        {
                            tmp.Add(token);
                        }
                    }
                    else if (token.TokenType == TokenType.Variable)
                    {
                        if (tokenNext.TokenType == TokenType.Operation)
                        {
                            // Only a minus is rewritten here; a plus before a variable stays an
                            // ordinary operation token.
                            if (tokenNext.Value.Equals("-"))
                            {
                                if (i > 1)
                                {
                                    FunctionTokenMatch tokenNext2 = lst_tokens[i - 2];
                                    if (tokenNext2.TokenType == TokenType.Function || tokenNext2.TokenType == TokenType.Operation || tokenNext2.TokenType == TokenType.ParenthesisOpen || tokenNext2.TokenType == TokenType.Separation)
                                    {
                                        // These are added in reverse, so after tmp.Reverse() they
                                        // read -1, *, variable. Example: 2 * - x becomes 2 * -1 *
                                        // x.
                                        tmp.Add(token);
                                        tmp.Add(new FunctionTokenMatch(TokenType.Operation, "*", new List<string>()));
                                        tmp.Add(new FunctionTokenMatch(TokenType.Constant, "-1", new List<string>()));
                                        i--;
                                    }
                                    else
                                    {
                                        tmp.Add(token);
                                    }
                                }
                                else
                                {
                                    // This is the same rewrite for a minus that is the very first
                                    // token.
                                    tmp.Add(token);
                                    tmp.Add(new FunctionTokenMatch(TokenType.Operation, "*", new List<string>()));
                                    tmp.Add(new FunctionTokenMatch(TokenType.Constant, "-1", new List<string>()));
                                    i--;
                                }
                            }
                            else
                            {
                                tmp.Add(token);
                            }
                        }
                        else
                        {
                            tmp.Add(token);
                        }
                    }
                    else
                    {
                        tmp.Add(token);
                    }
                }
                else
                {
                    // At i == 0 there is no earlier token to inspect, so the first token is kept
                    // as it is.
                    tmp.Add(token);
                }
            }
            // Puts the tokens back into source order.
            tmp.Reverse();
            lst_tokens.Clear();
            lst_tokens.AddRange(tmp);
        }

        /// <summary>
        /// This forward variant folds signs into constants only; variables are not touched. It
        /// first records each constant index that follows a unary + or -, along with that sign, and
        /// edits the list afterwards.
        /// </summary>
        public void CureTokenListOld()
        {
            List<int> nosCont = new List<int>();
            List<string> signCont = new List<string>();
            for (int i = 1; i < lst_tokens.Count; i++)
            {
                FunctionTokenMatch token = lst_tokens[i];
                FunctionTokenMatch tokenPrev = lst_tokens[i - 1];
                if (token.TokenType == TokenType.Constant && tokenPrev.TokenType == TokenType.Operation)
                {
                    if (tokenPrev.Value.Equals("-") || tokenPrev.Value.Equals("+"))
                    {
                        if (i > 1)
                        {
                            FunctionTokenMatch tokenPrev2 = lst_tokens[i - 2];
                            // Together, the two checks accept the same four preceding types as
                            // CureTokenList.
                            if (tokenPrev2.TokenType == TokenType.Function || tokenPrev2.TokenType == TokenType.Operation)
                            {
                                nosCont.Add(i);
                                signCont.Add(tokenPrev.Value);
                            }
                            if (tokenPrev2.TokenType == TokenType.ParenthesisOpen || tokenPrev2.TokenType == TokenType.Separation)
                            {
                                nosCont.Add(i);
                                signCont.Add(tokenPrev.Value);
                            }
                        }
                        else
                        {
                            nosCont.Add(i);
                            signCont.Add(tokenPrev.Value);
                        }
                    }
                }
            }
            // Indices are applied from the highest down, so RemoveAt(index - 1) only shifts tokens
            // that are already handled. Example: signs at 0 and 3 with constants at 1 and 4 remove
            // 3 first and then 0, and both stored indices stay valid.
            for (int i = nosCont.Count - 1; i >= 0; i--)
            {
                lst_tokens[nosCont[i]].Value = signCont[i] + lst_tokens[nosCont[i]].Value;
                double numberMember = 0;
                double.TryParse(lst_tokens[nosCont[i]].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out numberMember);
                lst_tokens[nosCont[i]].operationOnStack = new FunctionOperationOnStackConstant(numberMember);
                lst_tokens.RemoveAt(nosCont[i] - 1);
            }
        }

        /// <summary>
        /// Runs ToRPN, which rechecks and rebuilds the output, then returns the text of each
        /// postfix token. ToRPN's 0/1 result is ignored, so an early stop yields a partial list.
        /// </summary>
        public List<string> GetRPNList()
        {
            ToRPN();
            List<string> lst = new List<string>();
            foreach (FunctionTokenMatch lst_token in lst_tokensRPN)
            {
                lst.Add(lst_token.Value);
            }
            return lst;
        }

        /// <summary>
        /// Does not call ToRPN, so it reflects the last conversion; before any conversion it
        /// returns just a newline. Each value goes on its own line.
        /// </summary>
        public string RPN_Text()
        {
            string txt = "\n";
            foreach (FunctionTokenMatch lst_token in lst_tokensRPN)
            {
                txt = txt + lst_token.Value + "\n";
            }
            return txt;
        }

        /// <summary>
        /// Like GetRPNList, but returns each token's operationOnStack, the evaluation steps in
        /// postfix order. Entries are not checked for null here; TestForErrorsRPN does that.
        /// </summary>
        public List<FunctionOperationOnStack> GetRPNOperations()
        {
            ToRPN();
            List<FunctionOperationOnStack> lst = new List<FunctionOperationOnStack>();
            foreach (FunctionTokenMatch lst_token in lst_tokensRPN)
            {
                lst.Add(lst_token.operationOnStack);
            }
            return lst;
        }

        //Debug
        public override string ToString()
        {
            // Writes one line per source token: IsMatch, Value, TokenType, Level, Priority and
            // ParameterNumber, separated by tabs.
            StringBuilder txtToken = new StringBuilder();
            foreach (FunctionTokenMatch tokenM in lst_tokens)
            {
                txtToken.Append(tokenM.IsMatch);
                txtToken.Append("\t   ");
                txtToken.Append(tokenM.Value);
                txtToken.Append("\t    ");
                txtToken.Append(tokenM.TokenType.ToString());
                txtToken.Append("\t    ");
                txtToken.Append(tokenM.Level);
                txtToken.Append("\t    ");
                txtToken.Append(tokenM.Priority);
                txtToken.Append("\t    ");
                txtToken.Append(tokenM.ParameterNumber);
                txtToken.Append("\n");
            }
            return txtToken.ToString();
        }

        public string ToStringRPN()
        {
            // Uses the same layout as ToString, but over the last ToRPN output, and without
            // running ToRPN.
            StringBuilder txtToken = new StringBuilder();
            foreach (FunctionTokenMatch tokenM in lst_tokensRPN)
            {
                txtToken.Append(tokenM.IsMatch);
                txtToken.Append("\t   ");
                txtToken.Append(tokenM.Value);
                txtToken.Append("\t    ");
                txtToken.Append(tokenM.TokenType.ToString());
                txtToken.Append("\t    ");
                txtToken.Append(tokenM.Level);
                txtToken.Append("\t    ");
                txtToken.Append(tokenM.Priority);
                txtToken.Append("\t    ");
                txtToken.Append(tokenM.ParameterNumber);
                txtToken.Append("\n");
            }
            return txtToken.ToString();
        }

        public string ToStringIsMatch()
        {
            // Shows, one per line, whether each source token has been matched by a pattern yet.
            StringBuilder txtToken = new StringBuilder();
            foreach (FunctionTokenMatch tokenM in lst_tokens)
            {
                txtToken.Append(tokenM.IsMatch);
                txtToken.Append("\n");
            }
            return txtToken.ToString();
        }

        public string ToStringTokenType()
        {
            // Lists one TokenType name per line for the source tokens.
            string fullList = "";
            foreach (FunctionTokenMatch tokenM in lst_tokens)
            {
                fullList = fullList + tokenM.TokenType.ToString() + "\n";
            }
            return fullList;
        }

        /// <summary>
        /// Converts lst_tokens to postfix in shunting-yard style. It returns 1 when the whole list
        /// was handled. It returns 0 as soon as a token of an unhandled type appears, which leaves
        /// lst_tokensRPN partial and the buffer undrained.
        /// </summary>
        public int ToRPN()
        {
            // The result list and the operator buffer are both cleared at the start, so nothing
            // from an earlier run is carried over.
            lst_tokensRPN.Clear();
            lst_operationsBuffer.Clear();

            // Throws InvalidOperationException when any token is unmatched or the opener and
            // closer counts differ, so the loop below only sees matched tokens.
            TestForErrors();

            int iop;
            bool flagCont;

            // This is the running depth: the sum of Level over the tokens read so far. Each
            // token's RealLevel is the depth including itself. With openers at Level 1 and closers
            // at -1, an opener shares the RealLevel of the tokens inside it, and a closer gets the
            // outer depth.
            int tmpLevel = 0;
            foreach (FunctionTokenMatch tokenM in lst_tokens)
            {
                tmpLevel = tmpLevel + tokenM.Level;
                tokenM.RealLevel = tmpLevel;
                // Operands go straight to the output.
                if (tokenM.TokenType == TokenType.Constant || tokenM.TokenType == TokenType.Variable)
                {
                    lst_tokensRPN.Add(tokenM);
                }
                else if (tokenM.TokenType == TokenType.Function || tokenM.TokenType == TokenType.Operation || tokenM.TokenType == TokenType.ParenthesisClose || tokenM.TokenType == TokenType.ParenthesisOpen)
                {
                    if (lst_operationsBuffer.Count != 0)
                    {
                        FunctionTokenMatch lastOperation = lst_operationsBuffer[lst_operationsBuffer.Count - 1];
                        // A Level 0 token pops the stack top when its Priority is greater than or
                        // equal to the top's, so a smaller Priority number binds tighter and equal
                        // priorities group left to right. Example: for a - b + c with equal
                        // priorities, - is popped before + is pushed, giving a b - c +.
                        if (tokenM.Level == 0)
                        {
                            if (tokenM.Priority >= lastOperation.Priority)
                            {
                                // Parentheses taken off the stack are dropped instead of emitted.
                                if (lastOperation.TokenType == TokenType.Function || lastOperation.TokenType == TokenType.Operation)
                                {
                                    lst_tokensRPN.Add(lastOperation);
                                }
                                // This first pop checks Priority only; the loop below also
                                // requires the same RealLevel, so it stops at entries from a
                                // different bracket depth.
                                lst_operationsBuffer.Remove(lastOperation);
                                if (lst_operationsBuffer.Count > 0)
                                {
                                    lastOperation = lst_operationsBuffer[lst_operationsBuffer.Count - 1];
                                    flagCont = (tokenM.Priority >= lastOperation.Priority) && (tokenM.RealLevel == lastOperation.RealLevel);
                                    while (flagCont)
                                    {
                                        if (lastOperation.TokenType == TokenType.Function || lastOperation.TokenType == TokenType.Operation)
                                        {
                                            lst_tokensRPN.Add(lastOperation);
                                        }
                                        lst_operationsBuffer.Remove(lastOperation);
                                        if (lst_operationsBuffer.Count > 0)
                                        {
                                            lastOperation = lst_operationsBuffer[lst_operationsBuffer.Count - 1];
                                            flagCont = (tokenM.Priority >= lastOperation.Priority) && (tokenM.RealLevel == lastOperation.RealLevel);
                                        }
                                        else
                                        {
                                            flagCont = false;
                                        }
                                    }
                                }
                                lst_operationsBuffer.Add(tokenM);
                            }
                            else
                            {
                                // The new token has a smaller Priority number than the top, so it
                                // waits above it. Example: if * has the smaller number, a + b * c
                                // stacks * over + and yields a b c * +.
                                lst_operationsBuffer.Add(tokenM);
                            }
                        }
                        else if (tokenM.Level == 1)
                        {
                            // Level 1 tokens raise the depth and are pushed without popping
                            // anything.
                            lst_operationsBuffer.Add(tokenM);
                        }
                        else
                        {
                            // Any other Level acts as a closer. After adding its Level, tmpLevel
                            // is the depth outside it, so every stack entry with RealLevel
                            // tmpLevel + 1 belongs to the bracket just closed and is popped;
                            // functions and operations are emitted. Example: a Level -1 closer at
                            // depth 2 lowers tmpLevel to 1 and pops the entries with RealLevel 2.
                            // The closer itself is not pushed.
                            iop = lst_operationsBuffer.Count - 1;
                            if (iop >= 0)
                            {
                                flagCont = lst_operationsBuffer[iop].RealLevel == (tmpLevel + 1);
                                while (flagCont)
                                {
                                    if (lst_operationsBuffer[iop].TokenType == TokenType.Function || lst_operationsBuffer[iop].TokenType == TokenType.Operation)
                                    {
                                        lst_tokensRPN.Add(lst_operationsBuffer[iop]);
                                    }
                                    lst_operationsBuffer.Remove(lst_operationsBuffer[iop]);
                                    iop--;
                                    if (iop >= 0)
                                    {
                                        // The loop goes on with RealLevel, so every token of the
                                        // depth just left is popped.
                                        flagCont = (lst_operationsBuffer[iop].RealLevel == (tmpLevel + 1));
                                    }
                                    else
                                    {
                                        flagCont = false;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With an empty stack, any of these tokens is pushed, a closer included.
                        lst_operationsBuffer.Add(tokenM);
                    }
                }
                else if (tokenM.TokenType == TokenType.Separation)
                {
                    // A separator is never pushed. It pops entries from the top while their own
                    // Level equals the current depth and their ParameterNumber is 0, emitting all
                    // but parentheses, and stops at the first entry that fails the test.
                    iop = lst_operationsBuffer.Count - 1;
                    if (iop >= 0)
                    {
                        flagCont = lst_operationsBuffer[iop].Level == tmpLevel && (lst_operationsBuffer[iop].ParameterNumber == 0);
                        while (flagCont)
                        {
                            if ((lst_operationsBuffer[iop].TokenType != TokenType.ParenthesisClose) && (lst_operationsBuffer[iop].TokenType != TokenType.ParenthesisOpen))
                            {
                                lst_tokensRPN.Add(lst_operationsBuffer[iop]);
                            }
                            lst_operationsBuffer.Remove(lst_operationsBuffer[iop]);
                            iop--;
                            if (iop >= 0)
                            {
                                flagCont = lst_operationsBuffer[iop].Level == tmpLevel && (lst_operationsBuffer[iop].ParameterNumber == 0);
                            }
                            else
                            {
                                flagCont = false;
                            }
                        }
                    }
                }
                else
                {
                    // Any other token type ends the conversion at once with 0, and the stack is
                    // not drained.
                    return 0;
                }
            }

            // Drains what is left on the stack from the top, emitting functions and operations and
            // discarding parentheses and separators.
            for (int i = lst_operationsBuffer.Count - 1; i >= 0; i--)
            {
                if ((lst_operationsBuffer[i].TokenType != TokenType.ParenthesisClose) && (lst_operationsBuffer[i].TokenType != TokenType.ParenthesisOpen) && (lst_operationsBuffer[i].TokenType != TokenType.Separation))
                {
                    lst_tokensRPN.Add(lst_operationsBuffer[i]);
                }
            }
            return 1;
        }

        //Test if the code is reading correctly.
        private bool IsOk()
        {
            // allItems collects a listing of the tokens read so far, so the exception shows the
            // context up to the unmatched token. The method either throws or returns true.
            string allItems = "\text:";
            bool flag = true;
            foreach (FunctionTokenMatch item in lst_tokens)
            {
                allItems += "\nType:" + item.TokenType.ToString() + " Value:" + item.Value + " Level:" + item.Level.ToString();
                if (!item.IsMatch)
                {
                    throw (new InvalidOperationException("Error during the reading of the function,not reconised item : " + item.Value + allItems));
                }
            }
            return flag;
        }

        private void IsOkParenthesis()
        {
            // Function tokens are counted together with opening parentheses, so each function
            // needs its own closing parenthesis. Only the totals are compared, not the order in
            // which they appear.
            int openN = 0;
            int closeN = 0;

            foreach (FunctionTokenMatch m in lst_tokens)
            {
                if (m.TokenType == TokenType.Function || m.TokenType == TokenType.ParenthesisOpen)
                {
                    openN++;
                }
                if (m.TokenType == TokenType.ParenthesisClose)
                {
                    closeN++;
                }
            }
            if (closeN != openN)
            {
                throw (new InvalidOperationException("Pas le même nombre de parenthèse ouvrantes et fermantes:" + openN + "( vs." + closeN + ") ."));
            }
        }

        /// <summary>
        /// ToRPN runs this before every conversion; it can also be called on its own after the
        /// regex passes and sign folding.
        /// </summary>
        public void TestForErrors()
        {
            IsOk();
            IsOkParenthesis();
        }

        public void TestForErrorsRPN()
        {
            // ToRPN does not call this, so it checks only the output of the last conversion; with
            // no conversion yet the list is empty and nothing is checked.
            IsOkRPN();
        }

        private void IsOkRPN()
        {
            foreach (FunctionTokenMatch m in lst_tokensRPN)
            {
                // Every emitted token must be matched, carry an operationOnStack for evaluation
                // and have a defined type; the first token that fails throws.
                if (!m.IsMatch || m.operationOnStack == null || m.TokenType == TokenType.NotDefined)
                {
                    throw (new InvalidOperationException("Erreur dans la fonction en RPN, balise non reconnue : " + m.Value + "."));
                }
            }
        }
    }
}
