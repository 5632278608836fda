/*
 * Evaluates an arithmetic string with + - * / ^ and parentheses in four stages that
 * CalculateExpression runs in order. CreateExpr splits the text into tokens, CheckExpr validates
 * their order, GenBalanExpr reorders them into postfix, and CalculatingBalan evaluates that
 * postfix list with Cal. Tokens pass between stages as strings in caller-supplied ArrayLists, and
 * results come back as strings: "#UNDEFINE" for division by zero and "Missing operand" for a
 * rejected expression. Each public method first offers its arguments to Call.Method under
 * "WeltaLor.CalculateExpression", and a non-null reply replaces the rest of that method.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SmErrorLib;


    //'程式說明：  簡易算算機（加、減、乘、除）


namespace LorlaNor
{
    public class ExpressionCalculator
    {
        /// <summary>
        /// Every stage tests operator membership against this string, while the switch cases repeat
        /// the same five characters literally, so the two must list the same operators.
        /// </summary>
        public string sOperator = "+-*/^";     //'運算子

        public void CreateExpr(string pExpr, ArrayList objExpr)
        {   //'建立運算式陣列

            object[] oPara = { this, pExpr, objExpr };
            // A non-null result from Call.Method ends the method here and leaves objExpr as the
            // hook left it.
            if (Call.Method("WeltaLor.CalculateExpression", "CreateExpr", null, oPara) != null) { return; }

            string sExpr = null;
            short i = 0;
            string sTemp = null;
            string tsOpr = null;
            bool step1Pass = false;
            sExpr = pExpr.Replace(" ", "");  //'移除空白
            // A leading sign becomes a binary operator on zero, so "-2*3" is tokenized as "0-2*3".
            if (sOperator.IndexOf(sExpr.Substring(0, 1)) >= 0) {
                sExpr = "0" + sExpr;  //'補零
            }
            sTemp = "";
            tsOpr = "";
            i = 0;
            // sTemp collects the characters of the current operand, and each operator or
            // parenthesis flushes it to objExpr before being added as its own token; for example,
            // "-2*(-3+4)" gives 0, -, 2, *, (, -3, +, 4, ).
            for (i = 0; (i <= (sExpr.Length - 1)); i++) {
                tsOpr = sExpr.Substring(i, 1);
                switch (tsOpr) {
                    case "+":
                    case "-":
                    case "*":
                    case "/":
                    case "^":
                        // An operator that comes right after "(" with no operand started is kept
                        // in sTemp as the sign of the next number, which is how "(-3" yields the
                        // single token "-3".
                        step1Pass = false;
                        if (objExpr.Count == 0) {
                            if (sTemp == null || string.IsNullOrEmpty(sTemp.Trim())) {
                                step1Pass = true;
                            }
                        } else if (objExpr.Count >= 1) {
                            if ((sTemp == null || string.IsNullOrEmpty(sTemp.Trim())) & objExpr[objExpr.Count - 1].Equals("(")) {
                                step1Pass = true;
                            }
                        }

                        if (step1Pass) {
                            sTemp = sTemp + tsOpr;
                        } else {
                            if (sTemp.Trim().Length != 0) {
                                objExpr.Add(sTemp);
                            }
                            objExpr.Add(tsOpr);
                            sTemp = "";
                        }

                        break;
                    case "(":
                    case ")":
                        if (sTemp.Trim().Length != 0) {
                            objExpr.Add(sTemp);
                        }
                        objExpr.Add(tsOpr);
                        sTemp = "";
                        break;

                    default:
                        sTemp = sTemp + tsOpr;
                        break;
                }
            }

            // Flushes the final operand, because no following operator or parenthesis is left to
            // do it.
            if (sTemp.Trim().Length != 0) {
                objExpr.Add(sTemp);
            }

        }

        /// <summary>
        /// Malformed lists return false rather than throwing; each rule only clears the flag, and
        /// the loop still runs to the end, with tmpOpr holding the previous token so each token is
        /// judged against its neighbour.
        /// </summary>
        public bool CheckExpr(ArrayList objExpr)
        {   //'簡易的運算式檢查
            //'    ● 四則運算符號前後一定要有運算元，不能兩個連續，例如 */ 為不合法

            object[] oPara = { this, objExpr };
            object objRet = Call.Method("WeltaLor.CalculateExpression", "CheckExpr", null, oPara);
            if (objRet != null) { return (bool)objRet; }

            bool CheckExpr = true;
            string i = null;
            string tmpOpr = "";
            int lp = 0;
            int rp = 0;
            double dNum = 0;


            for (short j = 0; j <= (objExpr.Count - 1); j++) {
                i = (string)objExpr[j];
                // Rejects a number carrying a sign that only + and - may give; for example, "(*5"
                // tokenizes to "(", "*5" and fails here.
                if (("*/^".IndexOf(i.Substring(0, 1)) >= 0) & i.Length > 1) {   //'數位長度超過兩位首碼為 * / ^ 以上之符號
                    CheckExpr = false;
                }
                // Any other token must be found within the operator and parenthesis characters or
                // parse as a double, so "-3" passes as a number and "2a" fails.
                if ((sOperator + "()").IndexOf(i) < 0 && !double.TryParse(i, out dNum)) {
                    CheckExpr = false;
                }

                if (i == "(") {
                    lp = lp + 1;
                }
                if (i == ")") {
                    rp = rp + 1;
                    // A ")" that arrives before its matching "(" makes rp exceed lp at that point,
                    // so ")1(" fails even though the final counts are equal.
                    if (rp > lp) {
                        CheckExpr = false;
                    }
                }

                // The first token has no predecessor, so the adjacency rules start at the second
                // token.
                if (j > 0) {
                    switch (i) {
                        case "+":
                        case "-":
                            // Two operators in a row are rejected; for example, "2*-3" tokenizes
                            // as 2, *, -, 3 and fails when "-" follows "*".
                            if ((sOperator.IndexOf(tmpOpr) >= 0)) {
                                CheckExpr = false;
                            }
                            break;
                        case "*":
                        case "/":
                        case "^":
                            if (sOperator.IndexOf(tmpOpr) >= 0) {
                                CheckExpr = false;
                            }

                            // A "*", "/" or "^" placed directly after "(" has no left operand.
                            if (tmpOpr == "(") {
                                CheckExpr = false;
                            }
                            break;
                        case "(":
                            // A "(" must follow an operator or another "(", so "2(3)" is rejected
                            // and implicit multiplication is not accepted.
                            if ((sOperator.IndexOf(tmpOpr) < 0) & tmpOpr != "(") {
                                CheckExpr = false;
                            }
                            break;
                        case ")":
                            // A ")" placed straight after an operator or "(" closes an empty or
                            // unfinished group, as in "()" or "(1+)".
                            if ((sOperator + "(").IndexOf(tmpOpr) >= 0) {
                                CheckExpr = false;
                            }

                            break;
                        default:
                            // An operand placed right after ")" has no operator between them, as
                            // in "(1)2".
                            if (tmpOpr == ")") {
                                CheckExpr = false;
                            }
                            break;
                    }
                }

                tmpOpr = i;
            }

            // The counts must match, and a ")" before its "(" was already rejected; the list must be non-empty
            // for the last-token check.
            if (lp != rp) {
                CheckExpr = false;
            } else {
                // A trailing operator, as in "1+", has no right operand.
                if (sOperator.IndexOf((string)objExpr[objExpr.Count - 1]) >= 0) {
                    CheckExpr = false;
                }
            }

            return CheckExpr;
        }

        /// <summary>
        /// Converts infix tokens to postfix with an operator stack, and parentheses never reach
        /// objBalanExpr; for example, 0 - 2 * ( -3 + 4 ) becomes 0 2 -3 4 + * -, which evaluates to
        /// -2.
        /// </summary>
        public void GenBalanExpr(ArrayList objOrgExpr, ArrayList objBalanExpr)
        {   //   Reverse Polish Notation
            //   中序式轉換成後序式

            object[] oPara = { this, objOrgExpr, objBalanExpr };
            if (Call.Method("WeltaLor.CalculateExpression", "GenBalanExpr", null, oPara) != null) { return; }

            short i = 0;
            string tOpr = null;
            string sTemp = null;
            Stack OprStack = new Stack();


            //'Reverse Polish Notation
            for (i = 0; (i <= (objOrgExpr.Count - 1)); i++) {
                tOpr = (string)objOrgExpr[i];
                switch (tOpr) {
                    case "(":
                        OprStack.Push(tOpr);
                        break;
                    case ")":
                        // Pops operators into the output until the matching "(" is reached; that
                        // "(" is dropped.
                        sTemp = (string)OprStack.Pop();
                        while ((!string.IsNullOrEmpty(sTemp.Trim()) & sTemp != "(")) {
                            objBalanExpr.Add(sTemp);
                            sTemp = (string)OprStack.Pop();
                        }
                        break;
                    case "+":
                    case "-":           //'加減運算符號比較精簡的表示法
                        if (OprStack.Count > 0) {
                            // + and - bind the loosest, so every operator above the nearest "(" is
                            // output first, which makes equal-precedence operators
                            // left-associative: "5-2+1" becomes 5 2 - 1 +.
                            while ((OprStack.Count > 0 && sOperator.IndexOf((string)OprStack.Peek()) >= 0)) {
                                sTemp = (string)OprStack.Pop();
                                objBalanExpr.Add(sTemp);
                            }
                        }
                        OprStack.Push(tOpr);
                        break;
                    case "*":
                    case "/":         //'乘除運算符號比較精簡的表示法
                        if (OprStack.Count > 0) {
                            // Every *, / or ^ on top is popped; a "+" or "-" below them stays on
                            // the stack because it binds more loosely.
                            while (OprStack.Count > 0 && "*/^".IndexOf((string)OprStack.Peek()) >= 0) {
                                sTemp = (string)OprStack.Pop();
                                objBalanExpr.Add(sTemp);
                            }
                        }
                        OprStack.Push(tOpr);
                        break;
                    case "^":         //'次方運算符號;;20120319
                        if (OprStack.Count > 0) {
                            // Only a "^" already on top is output, so "2^3^2" becomes 2 3 ^ 2 ^,
                            // which Cal evaluates as (2^3)^2 = 64.
                            if ("^".IndexOf((string)OprStack.Peek()) >= 0) {
                                sTemp = (string)OprStack.Pop();
                                objBalanExpr.Add(sTemp);
                            }
                        }
                        OprStack.Push(tOpr);
                        break;
                    default:
                        objBalanExpr.Add(tOpr);
                        break;
                }
            }

            // Operators still on the stack after the last token are flushed, top first.
            while (OprStack.Count > 0) {
                sTemp = (string)OprStack.Pop();
                objBalanExpr.Add(sTemp);
            }
        }

        /// <summary>
        /// Keeps a stack of operand strings; each operator replaces its two operands with Cal's
        /// result, and the value left on top is the answer.
        /// </summary>
        public string CalculatingBalan(ArrayList objBalan)
        {   //  把運算式後序式帶進去算

            object[] oPara = { this, objBalan };
            object objRet = Call.Method("WeltaLor.CalculateExpression", "CalculatingBalan", null, oPara);
            if (objRet != null) { return (string)objRet; }

            Stack Num = new Stack();
            short i = 0;
            string tmpBalan = null;
            string sNum1 = null;
            string sNum2 = null;
            string tCal = null;

            for (i = 0; i <= (objBalan.Count - 1); i++) {
                tmpBalan = (string)objBalan[i];
                if (sOperator.IndexOf(tmpBalan) >= 0) {
                    // The right operand is popped first, and the order matters for -, / and ^; for
                    // example, 7 2 - calls Cal("7", "2", "-") and gives "5".
                    sNum2 = (string)Num.Pop();
                    sNum1 = (string)Num.Pop();

                    tCal = (string)Cal(sNum1, sNum2, tmpBalan);
                    // A "#" marks an error result from Cal, so evaluation stops and that text is
                    // returned without reading the remaining tokens.
                    if (tCal.IndexOf("#") >= 0) {
                        Num.Clear();
                        Num.Push(tCal);
                        return tCal;
                    } else {
                        Num.Push(tCal);
                    }
                } else {
                    Num.Push(tmpBalan);
                }
            }


            return (string)Num.Peek();
        }

        public System.Object Cal(string sNum1, string sNum2, string cOpr)
        {

            object[] oPara = { this, sNum1, sNum2, cOpr };
            object objRet = Call.Method("WeltaLor.CalculateExpression", "Cal", null, oPara);
            if (objRet != null) { return objRet; }
            
            String sRet = "";
            switch (cOpr) {
                case "+":
                    sRet = System.Convert.ToString(System.Convert.ToDouble(sNum1) + System.Convert.ToDouble(sNum2));
                    break;
                case "-":
                    sRet = System.Convert.ToString(System.Convert.ToDouble(sNum1) - System.Convert.ToDouble(sNum2));
                    break;
                case "*":
                    sRet = System.Convert.ToString(System.Convert.ToDouble(sNum1) * System.Convert.ToDouble(sNum2));
                    break;
                case "^":    //'次方   20120319
                    sRet = System.Convert.ToString(Math.Pow(System.Convert.ToDouble(sNum1), System.Convert.ToDouble(sNum2)));
                    break;
                case "/":
                    // A zero divisor yields the marker "#UNDEFINE" instead of Infinity, and
                    // CalculatingBalan detects the marker by its "#".
                    if (string.IsNullOrEmpty(sNum2.Trim()) | System.Convert.ToDouble(sNum2) == 0) {
                        sRet = "#UNDEFINE";
                    } else {
                        sRet = System.Convert.ToString(System.Convert.ToDouble(sNum1) / System.Convert.ToDouble(sNum2));
                    }
                    break;
            }

            return sRet;               //'計算結果回傳
        }
        public string CalculateExpression(string sExpr)
        {   //'算式計算
            object[] oPara = { this, sExpr };
            object objRet = Call.Method("WeltaLor.CalculateExpression", "CalculateExpression", null, oPara);
            if (objRet != null) { return (string)objRet; }

            // Blank or all-space input returns "" before any tokenizing.
            if (string.IsNullOrEmpty(sExpr.Trim())) {
                return "";
            }

            ArrayList lOrgExpr = new ArrayList();
            ArrayList lBalanExpr = new ArrayList();

            lOrgExpr.Clear();
            lBalanExpr.Clear();

            CreateExpr(sExpr, lOrgExpr);

            // CheckExpr guards GenBalanExpr and CalculatingBalan, whose stack pops need balanced
            // parentheses and an operand for each operator.
            if (CheckExpr(lOrgExpr)) {
                GenBalanExpr(lOrgExpr, lBalanExpr);
                return CalculatingBalan(lBalanExpr);
            } else {
                // Any failed check rule returns this text, not only a missing operand.
                return "Missing operand";   //'運算式有誤
            }
        }

    }
}
