/*
 * Evaluates an infix arithmetic expression given as text and returns the result as a string.
 * CalculateExpression drives four steps in order: CreateExpr splits the text into number, operator
 * and parenthesis tokens, CheckExpr rejects malformed token sequences, GenBalanExpr reorders the
 * tokens into postfix with an operator stack, and CalculatingBalan evaluates the postfix list with
 * a value stack, handing each operation to Cal. Numbers travel between the steps as strings, and
 * the only state shared between methods is the fixed operator set sOperator.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

namespace JalroTra
{
    public class ExpressionCalculator
    {
        /// <summary>
        /// Membership is tested with IndexOf, a substring search, so a lookup only means "is an
        /// operator" for single-character tokens or numbers; an empty string would match at index
        /// 0.
        /// </summary>
        string sOperator = "+-*/^";
        /// <summary>
        /// Appends tokens to objExpr without clearing it; pExpr must contain a non-space character,
        /// otherwise Substring(0, 1) throws, which CalculateExpression guards against.
        /// </summary>
        public void CreateExpr(string pExpr, ArrayList objExpr)
        {

            string s = pExpr.Replace(" ", "");

            // A leading operator gets a zero left operand, so "-5+3" becomes "0-5+3" and a leading
            // sign turns into a subtraction.
            if (sOperator.IndexOf(s.Substring(0, 1)) >= 0)
            {
                s = "0" + s;
            }



            string strNum = "";
            string c = null;
            Int16 i = 0;
            bool bNegative = false;
            i = 0;
            while (i <= s.Length - 1)
            {
                c = s.Substring(i, 1);
                switch (c)
                {
                    case "+":
                    case "-":
                    case "*":
                    case "/":
                    case "^":
                        bNegative = false;
                        // An operator with no pending number right after "(" is kept as the sign
                        // of the next number: "(-3)" yields "(", "-3", ")". "(*3" yields the token
                        // "*3", which CheckExpr rejects, and "5+-5" yields separate "+" and "-"
                        // tokens, also rejected.
                        if (objExpr.Count == 0)
                        {
                            if (string.IsNullOrEmpty(strNum.Trim()))
                            {
                                bNegative = true;
                            }
                        }
                        else if (string.IsNullOrEmpty(strNum.Trim()) & objExpr[objExpr.Count - 1].ToString() == "(")
                        {
                            bNegative = true;
                        }
                        if (bNegative)
                        {
                            strNum = strNum + c;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(strNum.Trim()))
                            {
                                objExpr.Add(strNum);
                            }
                            objExpr.Add(c);
                            strNum = "";
                        }
                        break;

                    case "(":
                    case ")":
                        if (!string.IsNullOrEmpty(strNum.Trim()))
                        {
                            objExpr.Add(strNum);
                        }
                        objExpr.Add(c);
                        strNum = "";
                        break;
                    // Any other character, including letters and decimal separators, goes into the
                    // current number; CheckExpr later decides whether it parses.
                    default:
                        strNum = strNum + c;
                        break;
                }
                i = (short)(i + 1);
            }

            if (!string.IsNullOrEmpty(strNum.Trim()))
            {
                objExpr.Add(strNum);
            }


        }

        /// <summary>
        /// Returns false if the token list breaks any rule; checking continues after a failure and
        /// only the combined result is returned. The list must hold at least one token, since the
        /// final check reads its last element.
        /// </summary>
        public bool CheckExpr(ArrayList objExpr)
        {
            bool functionReturnValue = false;
            // 檢查傳入的陣列型態
            functionReturnValue = true;

            // 表達式的前一個字元
            string PreChr = "";
            // 目前表達式中的字元
            string CurChr = null;
            // 左括號和是右括號個數
            int LBracketCount = 0;
            int RBracketCount = 0;
            decimal dNum = 0;
            // 迴圈檢查陣列型態
            Int16 lngCountLoop = 0;
            // 陣列中的字元
            for (lngCountLoop = 0; lngCountLoop <= objExpr.Count - 1; lngCountLoop++)
            {
                CurChr = (string)objExpr[lngCountLoop];

                // 運算子的下個字元不能還是運算子
                // 運算子只能是一個字元
                if ("*/^".IndexOf(CurChr.Substring(0, 1)) >= 0 & CurChr.Length > 1)
                {
                    functionReturnValue = false;
                }
                // Every token other than an operator or parenthesis must parse as a decimal in the
                // current culture.
                if ((sOperator + "()").IndexOf(CurChr) < 0 && !decimal.TryParse(CurChr, out dNum))
                {
                    functionReturnValue = false;
                }

                // 計算左右括號個數
                LBracketCount = LBracketCount + (CurChr == "(" ? 1 : 0);
                RBracketCount = RBracketCount + (CurChr == ")" ? 1 : 0);
                // Comparing running counts catches orders such as ")(" that equal totals alone
                // would pass.
                if (RBracketCount > LBracketCount)
                {
                    functionReturnValue = false;
                }

                // 驗證是否是以下的錯誤 :
                // 5+)
                // 5(+2
                // 5+-5
                if (lngCountLoop > 0)
                {
                    // Each token is checked against the previous one: + or - may not follow an
                    // operator; *, / or ^ may not follow an operator or "("; "(" must follow an
                    // operator or "("; ")" may not follow an operator or "("; a number may not
                    // follow ")". So "2(3)" and "(2)3" both fail.
                    switch (CurChr)
                    {
                        case "+":
                        case "-":
                            if (sOperator.IndexOf(PreChr) >= 0)
                            {
                                functionReturnValue = false;
                            }
                            break;
                        case "*":
                        case "/":
                        case "^":
                            if (sOperator.IndexOf(PreChr) >= 0)
                            {
                                functionReturnValue = false;
                            }
                            if (PreChr == "(")
                            {
                                functionReturnValue = false;
                            }
                            break;
                        case "(":
                            if (sOperator.IndexOf(PreChr) < 0 & PreChr != "(")
                            {
                                functionReturnValue = false;
                            }
                            break;
                        case ")":
                            if ((sOperator + "(").IndexOf(PreChr) >= 0)
                            {
                                functionReturnValue = false;
                            }
                            break;
                        default:
                            if (PreChr == ")")
                            {
                                functionReturnValue = false;
                            }
                            break;
                    }
                }
                PreChr = CurChr;
            }

            // 左右括號不匹配
            if (LBracketCount != RBracketCount)
            {
                functionReturnValue = false;
            }
            // 表達式中最後一個字元不能是運算子
            if (sOperator.IndexOf((string)objExpr[objExpr.Count - 1]) >= 0)
            {
                functionReturnValue = false;
            }
            return functionReturnValue;

        }

        /// <summary>
        /// Converts the validated infix tokens into postfix order, appended to objBalanExpr, with
        /// parentheses dropped. It relies on CheckExpr having passed: an unmatched ")" would pop an
        /// empty Stack and throw. Example: 2 * ( 3 + 4 ) becomes 2 3 4 + *.
        /// </summary>
        public void GenBalanExpr(ArrayList objOrgExpr, ArrayList objBalanExpr)
        {

            // 波蘭式輔助進棧
            Stack objStack = new Stack();
            Int16 lngCount = 0;
            string CurChr = null;
            string PulChr = null;


            // 轉換為波蘭式
            for (lngCount = 0; lngCount <= objOrgExpr.Count - 1; lngCount++)
            {
                CurChr = (string)objOrgExpr[lngCount];

                // 波蘭式輔助棧進出規則
                switch (CurChr)
                {
                    case "(":
                        objStack.Push(CurChr);

                        break;

                    case ")":
                        // Moves operators to the output until the matching "(", which is
                        // discarded.
                        PulChr = (string)objStack.Pop();
                        while (!string.IsNullOrEmpty(PulChr.Trim()) & PulChr != "(")
                        {
                            objBalanExpr.Add(PulChr);
                            PulChr = (string)objStack.Pop();
                        }
                        break;
                    case "+":
                    case "-":
                        if (objStack.Count > 0)
                        {
                            // + and - have the lowest precedence, so they pop every operator down
                            // to the nearest "(" (not in sOperator) or the bottom, making chains
                            // left-associative: "8-3+1" gives 8 3 - 1 +.
                            while (sOperator.IndexOf(((string)objStack.Peek())) >= 0)
                            {
                                PulChr = (string)objStack.Pop();
                                objBalanExpr.Add(PulChr);
                                if (objStack.Count <= 0)
                                {
                                    break;
                                }
                            }
                        }
                        objStack.Push(CurChr);
                        break;
                    case "*":
                    case "/":
                        if (objStack.Count > 0)
                        {
                            // * and / pop operators of equal or higher precedence (*, / and ^),
                            // leaving + and - below them.
                            while (objStack.Count > 0 && "*/^".IndexOf((string)objStack.Peek()) >= 0)
                            {
                                PulChr = (string)objStack.Pop();
                                objBalanExpr.Add(PulChr);
                            }
                        }
                        objStack.Push(CurChr);
                        break;
                    case "^":
                        if (objStack.Count > 0)
                        {
                            // ^ pops only a ^ on top; since two ^ therefore never sit adjacent on
                            // the stack, chains evaluate left to right: 2^3^2 gives 2 3 ^ 2 ^,
                            // which is 64.
                            if ("^".IndexOf((string)objStack.Peek()) >= 0)
                            {
                                PulChr = (string)objStack.Pop();
                                objBalanExpr.Add(PulChr);
                            }
                        }
                        objStack.Push(CurChr);
                        break;
                    default:
                        objBalanExpr.Add(CurChr);
                        break;
                }
            }
            // 剩餘的字原
            while (objStack.Count > 0)
            {
                // Leftover operators are appended last-pushed first.
                PulChr = (string)objStack.Pop();
                objBalanExpr.Add(PulChr);
            }

        }

        /// <summary>
        /// Evaluates a postfix list with a stack of number strings. For 2 3 4 + *, it pushes 2, 3
        /// and 4, + replaces 3 and 4 with "7", * replaces 2 and "7" with "14", and the top is
        /// returned. An operator with fewer than two operands on the stack would throw on Pop.
        /// </summary>
        public string CalculatingBalan(ArrayList objBalan)
        {
            // 計算波蘭式
            Stack objNumStack = new Stack();
            Int16 lngCount = 0;
            string sCur = null;
            string num1 = null;
            string num2 = null;
            string strResult = null;
            for (lngCount = 0; lngCount <= objBalan.Count - 1; lngCount++)
            {
                sCur = (string)objBalan[lngCount];
                if (sOperator.IndexOf(sCur) >= 0)
                {
                    // The first pop is the right operand, so it is passed second: 8 3 - computes
                    // 8-3, not 3-8.
                    num1 = (string)objNumStack.Pop();
                    num2 = (string)objNumStack.Pop();
                    strResult = (string)Cal(num2, num1, sCur);
                    // An error marker such as "#UNDEFINE" from division by zero ends evaluation
                    // and becomes the result.
                    if (strResult.IndexOf("#") >= 0)
                    {
                        objNumStack.Clear();
                        objNumStack.Push(strResult);
                        return strResult;
                    }
                    objNumStack.Push(strResult);


                }
                else
                {
                    objNumStack.Push(sCur);
                }

            }
            return (string)objNumStack.Peek();
        }

        /// <summary>
        /// Applies one operator to two number strings and returns the result as a string. +, -, *
        /// and / use decimal, so 0.1+0.2 gives exactly "0.3", while a result beyond decimal range
        /// throws OverflowException, not caught here. Any operator outside the five returns "".
        /// </summary>
        public object Cal(string sNum1, string sNum2, string cOpr)
        {

            // 計算結果
            string calResult = "";
            // 算式
            string strMath = sNum1 + cOpr + sNum2;
            switch (cOpr)
            {
                case "+":
                    calResult = Convert.ToString(ToDec(sNum1) + ToDec(sNum2));
                    break;
                case "-":
                    calResult = Convert.ToString(ToDec(sNum1) - ToDec(sNum2));
                    break;
                case "*":
                    calResult = Convert.ToString(ToDec(sNum1) * ToDec(sNum2));
                    break;
                case "^":
                    // ^ uses double, so its result may lose precision or print in exponent form; a
                    // non-finite result such as (-8)^0.5 prints as the culture's NaN symbol, which
                    // ToDec cannot parse if a later operator uses it.
                    calResult = Convert.ToString(Math.Pow(Convert.ToDouble(sNum1), Convert.ToDouble(sNum2)));
                    break;
                case "/":
                    // A zero or empty divisor gives the marker "#UNDEFINE" instead of an
                    // exception.
                    if (string.IsNullOrEmpty(sNum2.Trim()) | ToDec(sNum2) == 0)
                    {
                        calResult = "#UNDEFINE";
                    }
                    else
                    {
                        // Decimal division rounds to the type's precision: 1/3 gives
                        // "0.3333333333333333333333333333".
                        calResult = Convert.ToString(ToDec(sNum1) / ToDec(sNum2));
                    }
                    break;
            }
            return calResult;
        }

        // Results of ^ may print in exponent form, such as "1E+20".
        private static decimal ToDec(string s)
        {
            // Parses with the current culture, the same culture Convert.ToString uses when Cal
            // formats results, so intermediate values round-trip.
            return decimal.Parse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns "" for empty or whitespace-only input, "Missing operand" for any expression
        /// failing CheckExpr whatever rule it broke, and otherwise the string from
        /// CalculatingBalan, which may be "#UNDEFINE". Example: "2 * (3+4)" returns "14". Overflow
        /// and parse exceptions from Cal propagate to the caller.
        /// </summary>
        public string CalculateExpression(string sExpr)
        {

            if (string.IsNullOrEmpty(sExpr.Trim()))
            {
                return "";
            }

            // 表達式陣列
            ArrayList arrExpr = new ArrayList();
            // 波蘭式陣列
            ArrayList arrBalanExpr = new ArrayList();
            arrExpr.Clear();
            arrBalanExpr.Clear();
            CreateExpr(sExpr, arrExpr);

            // 如果表達式非法, 那麼不做計算, 直接返回表達式本身字元串
            if (CheckExpr(arrExpr))
            {
                GenBalanExpr(arrExpr, arrBalanExpr);
                return CalculatingBalan(arrBalanExpr);

            }
            else
            {
                return "Missing operand";
            }
        }

    }
}
