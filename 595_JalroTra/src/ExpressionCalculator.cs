/*
 * Evaluates an infix arithmetic string over +, -, *, / and ^ with parentheses and returns the
 * result as text. CalculateExpression runs the steps in a fixed order: CreateExpr splits the text
 * into string tokens, CheckExpr validates the token sequence, GenBalanExpr reorders the tokens
 * into postfix with an operator stack, and CalculatingBalan evaluates the postfix with an operand
 * stack, calling Cal for each operator. Tokens move between the steps in ArrayList instances the
 * caller supplies, and numbers stay strings throughout, formatted and parsed with the current
 * culture. Failures come back as text: "Missing operand" for rejected input and "#UNDEFINE" for
 * division by zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace JalroTra
{
    public class ExpressionCalculator
    {        
        /// <summary>
        /// Operator characters shared by every step; membership is tested with IndexOf on this
        /// string.
        /// </summary>
        string sOperator = "+-*/^";

        public ExpressionCalculator()
        {

        }

        /// <summary>
        /// Appends the tokens of pExpr to objExpr: numbers, single operators and parentheses, with
        /// spaces removed first. A sign directly after "(" stays part of the following number.
        /// Trace for "-3*(-2+1)": the leading "-" gets a "0" in front, and the tokens become 0, -,
        /// 3, *, (, -2, +, 1, ).
        /// </summary>
        public void CreateExpr(string pExpr, ArrayList objExpr)
        {
            string sExpr = pExpr.Replace(" ", "");
            // A leading operator gets a 0 in front, so "-5" becomes the binary 0 - 5 and the
            // postfix step always has a left operand.
            if (sOperator.IndexOf(sExpr.Substring(0, 1)) >= 0)
            {
                sExpr = "0" + sExpr;
            }

            string sTempOpr = "";
            string aEachCh = null;
            short i = 0;
            bool bAdd = false;
            for (i = 0; i <= sExpr.Length - 1; i++)
            {
                aEachCh = sExpr.Substring(i, 1);
                switch (aEachCh)
                {
                    case "+":
                    case "-":
                    case "*":
                    case "/":
                    case "^":
                        // An operator starts a signed number only when no operand text is pending
                        // and either nothing has been emitted yet or the previous token is "(";
                        // otherwise it ends the pending operand and becomes its own token.
                        bAdd = false;
                        if (objExpr.Count == 0)
                        {
                            if (string.IsNullOrEmpty(sTempOpr.Trim()))
                            {
                                bAdd = true;
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(sTempOpr.Trim()) & (string)objExpr[objExpr.Count - 1] == "(")
                            {
                                bAdd = true;
                            }
                        }

                        if (bAdd)
                        {
                            // A "*", "/" or "^" right after "(" is absorbed here as well, giving a
                            // token such as "*2", which CheckExpr then rejects.
                            sTempOpr = sTempOpr + aEachCh;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(sTempOpr.Trim()))
                            {
                                objExpr.Add(sTempOpr);
                            }
                            objExpr.Add(aEachCh);
                            sTempOpr = "";
                        }

                        break;
                    case "(":
                    case ")":
                        if (!string.IsNullOrEmpty(sTempOpr.Trim()))
                        {
                            objExpr.Add(sTempOpr);
                        }
                        objExpr.Add(aEachCh);
                        sTempOpr = "";
                        break;
                    default:
                        // Digits, separators and any other character collect into the pending
                        // operand; whether it is a valid number is decided later by CheckExpr.
                        sTempOpr = sTempOpr + aEachCh;
                        break;
                }
            }
            //最後一個Operand
            if (!string.IsNullOrEmpty(sTempOpr.Trim()))
            {
                objExpr.Add(sTempOpr);
            }
        }

        /// <summary>
        /// Returns false if any rule is broken, but scans every token instead of stopping at the
        /// first failure. Rules: each token is an operator, a parenthesis or a decimal; a token
        /// longer than one character may not start with *, / or ^; no operator follows an operator;
        /// *, / and ^ do not follow "("; "(" follows only an operator or "("; ")" follows neither;
        /// a number does not follow ")"; the parentheses balance; and the last token is not an
        /// operator. Example: "2(3)" fails because "(" follows the number 2.
        /// </summary>
        public bool CheckExpr(ArrayList objExpr)
        {
            bool bRet = true;
            string sPreStr = "";
            string aObj = null;
            int nLeftB = 0;
            int nRightB = 0;
            decimal dNum = 0;
            short i = 0;
            for (i = 0; i <= objExpr.Count - 1; i++)
            {
                aObj = (string)objExpr[i];
                // Catches an operator that CreateExpr merged into a number after "(", such as
                // "*2".
                if ("*/^".IndexOf(aObj.Substring(0, 1)) >= 0 & aObj.Length > 1)
                {
                    bRet = false;
                }
                // decimal.TryParse uses the current culture, so the accepted separators follow it;
                // a token like "#UNDEFINE" fails here.
                if ((sOperator + "()").IndexOf(aObj) < 0 && !decimal.TryParse(aObj, out dNum))
                {
                    bRet = false;
                }

                nLeftB = nLeftB + (aObj == "(" ? 1 : 0);
                nRightB = nRightB + (aObj == ")" ? 1 : 0);
                // Running counts: a ")" that closes more than has been opened fails at once, so
                // ")(" fails on its first token.
                if (nRightB > nLeftB)
                {
                    bRet = false;
                }

                if (i > 0)
                {
                    switch (aObj)
                    {
                        case "+":
                        case "-":
                            if (sOperator.IndexOf(sPreStr) >= 0)
                            {
                                bRet = false;
                            }
                            break;
                        case "*":
                        case "/":
                        case "^":
                            if (sOperator.IndexOf(sPreStr) >= 0)
                            {
                                bRet = false;
                            }
                            if (sPreStr == "(")
                            {
                                bRet = false;
                            }
                            break;
                        case "(":
                            if (sOperator.IndexOf(sPreStr) < 0 & sPreStr != "(")
                            {
                                bRet = false;
                            }
                            break;
                        case ")":
                            if ((sOperator + "(").IndexOf(sPreStr) >= 0)
                            {
                                bRet = false;
                            }
                            break;
                        default:
                            if (sPreStr == ")")
                            {
                                bRet = false;
                            }
                            break;
                    }
                }
                sPreStr = aObj;
            }

            // A ')' before its '(' was rejected above; here the counts must match.
            if (nLeftB != nRightB)
            {
                bRet = false;
            }

            // A trailing operator would have no right operand.
            if (sOperator.IndexOf((string)objExpr[objExpr.Count - 1]) >= 0)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Converts validated infix tokens in objOrgExpr to postfix in objBalanExpr. "+" and "-"
        /// pop every operator down to the nearest "(", "*" and "/" pop only *, / and ^, and "^"
        /// pops at most one "^", so ^ binds tightest. Trace for 0 - 3 * ( -2 + 1 ): the output is 0
        /// 3 -2 1 + * -. Expects tokens that have passed CheckExpr.
        /// </summary>
        public void GenBalanExpr(ArrayList objOrgExpr, ArrayList objBalanExpr)
        {
            short i = 0;
            string aObj = null;
            string aObj2 = null;
            System.Collections.Stack OprStack = new System.Collections.Stack();

            for (i = 0; i <= objOrgExpr.Count - 1; i++)
            {
                aObj = (string)objOrgExpr[i];
                switch (aObj)
                {
                    case "(":
                        OprStack.Push(aObj);
                        break;
                    case ")":
                        // Moves operators to the output until the matching "(" is popped; the "("
                        // itself is dropped.
                        aObj2 = (string)OprStack.Pop();
                        while (!string.IsNullOrEmpty(aObj2.Trim()) & aObj2 != "(")
                        {
                            objBalanExpr.Add(aObj2);
                            aObj2 = (string)OprStack.Pop();
                        }
                        break;
                    case "+":
                    case "-":
                        if (OprStack.Count > 0)
                        {
                            // The loop stops at "(" because "(" is not in sOperator, which keeps
                            // the operators of an enclosing group on the stack.
                            while (OprStack.Count > 0 && sOperator.IndexOf((string)OprStack.Peek()) >= 0)
                            {
                                aObj2 = (string)OprStack.Pop();
                                objBalanExpr.Add(aObj2);
                            }
                        }
                        OprStack.Push(aObj);
                        break;
                    case "*":
                    case "/":
                        if (OprStack.Count > 0)
                        {
                            // * and / pop every *, / or ^ above the nearest lower operator.
                            while (OprStack.Count > 0 && "*/^".IndexOf((string)OprStack.Peek()) >= 0)
                            {
                                aObj2 = (string)OprStack.Pop();
                                objBalanExpr.Add(aObj2);
                            }
                            OprStack.Push(aObj);
                        }
                        else
                        {
                            OprStack.Push(aObj);
                        }
                        break;
                    case "^":
                        if (OprStack.Count > 0)
                        {
                            // Only a "^" directly on top is emitted, so 2^3^2 becomes 2 3 ^ 2 ^
                            // and evaluates left to right as 8^2 = 64, while 2*3^2 becomes 2 3 2 ^
                            // * = 18.
                            if ("^".IndexOf((string)OprStack.Peek()) >= 0)
                            {
                                aObj2 = (string)OprStack.Pop();
                                objBalanExpr.Add(aObj2);
                                OprStack.Push(aObj);
                            }
                            else
                            {
                                OprStack.Push(aObj);
                            }
                        }
                        else
                        {
                            OprStack.Push(aObj);
                        }
                        break;
                    default:
                        objBalanExpr.Add(aObj);
                        break;
                }
            }

            // The remaining operators come out in stack order, highest precedence first.
            while (OprStack.Count > 0)
            {
                aObj2 = (string)OprStack.Pop();
                objBalanExpr.Add(aObj2);
            }
        }

        /// <summary>
        /// Evaluates postfix tokens with a stack of strings. Numbers are pushed, and each operator
        /// pops its right and then its left operand, calls Cal and pushes the text result. Trace
        /// for 0 3 -2 1 + * -: -2+1 = -1, 3*-1 = -3, 0 - -3 = 3, returned as "3".
        /// </summary>
        public string CalculatingBalan(ArrayList objBalan)
        {
            System.Collections.Stack stackEvaluatingExpr = new System.Collections.Stack();

            short i = 0;
            string aEachObj = null;
            string sNum2 = null;
            string sNum1 = null;
            string sResult = null;
            for (i = 0; i <= objBalan.Count - 1; i++)
            {
                aEachObj = (string)objBalan[i];
                if (sOperator.IndexOf(aEachObj) >= 0)
                {
                    // Pop order matters: the first pop is the right operand, so 8 2 / gives 8 / 2,
                    // not 2 / 8.
                    sNum2 = (string)stackEvaluatingExpr.Pop();
                    sNum1 = (string)stackEvaluatingExpr.Pop();
                    sResult = (string)Cal(sNum1, sNum2, aEachObj);

                    // A "#" marks an error string from Cal; evaluation stops and that string is
                    // returned in place of a number.
                    if (sResult.IndexOf("#") >= 0)
                    {
                        stackEvaluatingExpr.Clear();
                        stackEvaluatingExpr.Push(sResult);
                        return sResult;
                    }
                    else
                    {
                        stackEvaluatingExpr.Push(sResult);
                    }
                }
                else
                {
                    stackEvaluatingExpr.Push(aEachObj);
                }
            }
            // For valid postfix the final result is the only value left on the stack.
            return (string)stackEvaluatingExpr.Peek();
        }

        /// <summary>
        /// Applies one binary operator to two numeric strings and returns the result as a string
        /// typed as object. +, -, * and / use decimal arithmetic; ^ goes through double and
        /// Math.Pow, so 2 ^ 0.5 comes back as a rounded double string. A zero divisor yields
        /// "#UNDEFINE" instead of a DivideByZeroException.
        /// </summary>
        public object Cal(string sNum1, string sNum2, string cOpr)
        {
            string sResult = "";

            string strTmp = null;
            strTmp = sNum1 + cOpr + sNum2;
            switch (cOpr)
            {
                case "+":
                    sResult = Convert.ToString(ToDec(sNum1) + ToDec(sNum2));
                    break;
                case "-":
                    sResult = Convert.ToString(ToDec(sNum1) - ToDec(sNum2));
                    break;
                case "*":
                    sResult = Convert.ToString(ToDec(sNum1) * ToDec(sNum2));
                    break;
                case "^":
                    sResult = Convert.ToString(Math.Pow(Convert.ToDouble(sNum1), Convert.ToDouble(sNum2)));
                    break;
                case "/":
                    if (string.IsNullOrEmpty(sNum2.Trim()) | ToDec(sNum2) == 0)
                    {
                        sResult = "#UNDEFINE";
                    }
                    else
                    {
                        sResult = Convert.ToString(ToDec(sNum1) / ToDec(sNum2));                        
                    }
                    break;
            }
            return sResult;
        }

        // Results of ^ may print in exponent form, such as "1E+20".
        private static decimal ToDec(string s)
        {
            // Number plus AllowExponent accepts a sign, group and decimal separators and an
            // exponent, so "1E+20" from a ^ result parses as 100000000000000000000; the current
            // culture matches the one Convert.ToString used to write the value.
            return decimal.Parse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Blank input returns "", any CheckExpr failure returns "Missing operand", and otherwise
        /// the result or "#UNDEFINE" comes back as text. Each call builds new token lists, so
        /// nothing carries over between calls.
        /// </summary>
        public string CalculateExpression(string sExpr)
        {
            if (string.IsNullOrEmpty(sExpr.Trim()))
            {
                return "";
            }

            ArrayList lstOrgExpr = new ArrayList();
            ArrayList lstBalanExpr = new ArrayList();

            //初始化歸零
            lstOrgExpr.Clear();
            lstBalanExpr.Clear();

            CreateExpr(sExpr, lstOrgExpr);
            if (CheckExpr(lstOrgExpr))
            {
                GenBalanExpr(lstOrgExpr, lstBalanExpr);
                return CalculatingBalan(lstBalanExpr);
            }
            else
            {
                return "Missing operand";
            }
        }
    }
}
