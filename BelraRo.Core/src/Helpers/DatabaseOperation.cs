/*
 * Rewrites a stored query that uses dbo. token calls, Rtrim/SUBSTRING/CHARINDEX expressions,
 * getdate(), len, isnull and + into one that uses strftime, length, ifnull and ||, filling in
 * answers from a form submission along the way. GetFormattedExecutableQuery is the main path: it
 * swaps each token call for a numbered placeholder, resolves SUBSTRING expressions against answers
 * through GetSubStringModel, rewrites keywords and functions, adds an AS Result alias, and only
 * then puts the quoted answer values back. GetTokenModel and GetReplacmentModel parse the argument
 * list of one token call. GetFormattedGridQuestionQuery is a smaller variant that substitutes
 * answers directly, without the keyword rewrites. The batchSize and questionSize fields are
 * written by each GetFormattedExecutableQuery call and read later in that same call.
 */
using BelraRo.Core.Extensions;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Linq;
using BelraRo.Core.Interfaces.Helpers;

namespace BelraRo.Core.Helpers
{
    /// <summary>
    /// All parsing is done on plain strings with IndexOf and Substring, so token text must follow
    /// the exact layouts traced in each method below.
    /// </summary>
    public class DatabaseOperation : IDatabaseOperation
    {
        /// <summary>
        /// Number of repeated entries in a duplicate-enabled category, counted as how often the
        /// first question's token appears; it is set in GetFormattedExecutableQuery and is the loop
        /// bound over updatedQuestions.
        /// </summary>
        private int batchSize;
        /// <summary>
        /// Questions per entry, found by integer division of the total question count by batchSize;
        /// 7 questions with batchSize 3 give 2, so the seventh question falls into no batch.
        /// </summary>
        private int questionSize;
        #region Private variables
        /// <summary>
        /// Supplies the current user for guid tokens and :userid:; a null user leaves those tokens
        /// in the query unchanged.
        /// </summary>
        private ISystemUserService _systemUserService;
        /// <summary>
        /// Together with _jobRepository, used only by the :jobid: lookup chain that maps the
        /// submission's entity id to a job number.
        /// </summary>
        private readonly IJobFormRepository _jobFormRepository;
        private readonly IJobRepository _jobRepository;
        #endregion

        /// <summary>
        /// Database Operation Contructor
        /// </summary>
        /// <param name="systemUserService"></param>
        /// <param name="jobFormRepository"></param>
        /// <param name="jobRepository"></param>
        public DatabaseOperation(ISystemUserService systemUserService, IJobFormRepository jobFormRepository, IJobRepository jobRepository)
        {
            _systemUserService = systemUserService;
            _jobFormRepository = jobFormRepository;
            _jobRepository = jobRepository;
        }

        #region Methods

        #region Common
        /// <summary>
        /// Parses one token call such as dbo.Fn('Cat','Q1','-','2') into parent token, question
        /// token, split character and position: after dbo. it takes the text between the first '('
        /// and the first ')', strips single quotes and splits on commas, so this example yields
        /// Cat, Q1, - and 2. Any parsing exception, including a call with fewer than two arguments,
        /// is logged and null is returned, which callers treat as no token.
        /// </summary>
        public FormTokenModel GetTokenModel(string query)
        {
            FormTokenModel formTokenModel;
            try
            {
                string dbo = "dbo.";
                string replace = "REPLACE";
                int index;
                string tokenString = string.Empty;
                string replacementString = string.Empty;
                string tempReplacementString = string.Empty;
                index = query.IndexOf(dbo, StringComparison.CurrentCulture);
                // Both strings start as everything after the first dbo.; tokenString is then
                // narrowed to the part to substitute, while tempReplacementString keeps the whole
                // call.
                tempReplacementString = tokenString = query.Substring(index + dbo.Length);

                // The check is case-sensitive, so only an upper-case REPLACE takes this path.
                if (query.Contains(replace))
                {
                    // The REPLACE arguments are parsed before tokenString is cut down, because
                    // GetReplacmentModel searches for REPLACE in the full text.
                    ReplacementModel replacementModel = GetReplacmentModel(replace, tokenString);
                    // Narrows tokenString to the inner REPLACE(...) call, from after the outer '('
                    // up to and including the first ')', which closes REPLACE.
                    index = tokenString.IndexOf("(", StringComparison.CurrentCulture);
                    tokenString = tokenString.Substring(index + 1);
                    index = tokenString.IndexOf(")", StringComparison.CurrentCulture);
                    tokenString = tokenString.Substring(0, index + 1);
                    // string.Replace throws for an empty value to find, so an empty character
                    // leaves the text as it is.
                    if (!string.IsNullOrEmpty(replacementModel.CharecterInString))
                        replacementString = replacementModel.ReplacmentString.Replace(replacementModel.CharecterInString, replacementModel.CharecterToChange);
                    else
                        replacementString = replacementModel.ReplacmentString;

                    replacementString = "'" + replacementString + "'";

                    // The inner call is replaced by its computed result in quotes, so
                    // Fn(REPLACE('##P##,##Q##','_',' ')) becomes Fn('##P##,##Q##'), and the comma
                    // split below then sees ##P## and ##Q## as two separate arguments.
                    tempReplacementString = tempReplacementString.Replace(tokenString, replacementString);
                    
                    // Keeps only the argument list of the outer call, between its '(' and its
                    // first ')'.
                    index = tempReplacementString.IndexOf("(", StringComparison.CurrentCulture);
                    tempReplacementString = tempReplacementString.Substring(index + 1);
                    index = tempReplacementString.IndexOf(")", StringComparison.CurrentCulture);
                    tempReplacementString = tempReplacementString.Substring(0, index);
                }
                else
                {
                    index = tokenString.IndexOf("(", StringComparison.CurrentCulture);
                    tokenString = tokenString.Substring(index + 1);
                    index = tokenString.IndexOf(")", StringComparison.CurrentCulture);
                    tokenString = tokenString.Substring(0, index);
                    tempReplacementString = tokenString;
                }
                // Quotes are removed before splitting, so arguments are separated by comma
                // position alone.
                tempReplacementString = tempReplacementString.Replace("'", "");
                string[] value = tempReplacementString.Split(',');
                // value[0] and value[1] must exist, or the index throws into the catch below;
                // SplitChar and Position are optional and become empty strings when missing or
                // empty, and every value is trimmed.
                formTokenModel = new FormTokenModel()
                {
                    ParentToken = value[0]?.ToString().Trim(),
                    QuestionToken = value[1]?.ToString().Trim(),
                    SplitChar = (value.Length > 2 && !string.IsNullOrEmpty(value[2].ToString())) ? value[2]?.ToString().Trim() : string.Empty,
                    Position = (value.Length > 3 && !string.IsNullOrEmpty(value[3].ToString())) ? value[3]?.ToString().Trim() : string.Empty,
                };
                return formTokenModel;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Extracts the REPLACE arguments from the first rpString(...) in replacementString: the
        /// text between the next '(' and the next ')', quotes stripped, split on commas. When the
        /// second piece contains ##, the text to change is taken as two comma-separated tokens, so
        /// REPLACE('##P##,##Q##','_',' ') yields ##P##,##Q## with _ to become a space; otherwise
        /// REPLACE('abc','b','x') yields abc, b and x. Pieces are not trimmed, and too few pieces
        /// throw to the caller.
        /// </summary>
        public ReplacementModel GetReplacmentModel(string rpString, string replacementString)
        {
            int index = replacementString.IndexOf(rpString, StringComparison.CurrentCulture);
            replacementString = replacementString.Substring(index + rpString.Length);
            index = replacementString.IndexOf("(", StringComparison.CurrentCulture);
            replacementString = replacementString.Substring(index + 1);
            index = replacementString.IndexOf(")", StringComparison.CurrentCulture);
            replacementString = replacementString.Substring(0, index);
            replacementString = replacementString.Replace("'", "");
            string[] strArr = replacementString.Split(',');
            ReplacementModel replacementModel = new ReplacementModel();
            if (strArr[1].Contains("##"))
            {
                replacementModel.ReplacmentString = strArr[0] + "," + strArr[1];
                replacementModel.CharecterInString = strArr[2];
                replacementModel.CharecterToChange = strArr[3];
            }
            else
            {
                replacementModel.ReplacmentString = strArr[0];
                replacementModel.CharecterInString = strArr[1];
                replacementModel.CharecterToChange = strArr[2];
            }
            return replacementModel;
        }

        /// <summary>
        /// Parses SUBSTRING('Cat','Q1',1,CHARINDEX('-','Cat','Q1')-1), optionally wrapped in
        /// Rtrim(, into parent token, question token, start position, search character, sign and
        /// number; for this example it returns Cat, Q1, 1, -, - and 1. The length arithmetic
        /// assumes SUBSTRING( begins the text right after Rtrim( (or begins query), and the
        /// CHARINDEX tail must reduce to one search character, one sign character and one digit;
        /// other layouts throw or split into other fields.
        /// </summary>
        public SubStringModel GetSubStringModel(string query)
        {
            SubStringModel subStringModel = new SubStringModel();
            string rtrim = "Rtrim";
            string subString = "SUBSTRING";
            string charIndex = "CHARINDEX";
            int subIndex, index;
            string subStringsValue = string.Empty;
            string charIndexString = string.Empty;
            // Rtrim( is skipped as six characters, the name plus its opening parenthesis, so
            // nothing may stand between them.
            if (query.Contains(rtrim))
            {
                subIndex = query.IndexOf(rtrim, StringComparison.CurrentCulture);
                subStringsValue = query.Substring(subIndex + rtrim.Length + 1);
            }
            else
            {
                subStringsValue = query;
            }
            subIndex = subStringsValue.IndexOf(subString, StringComparison.CurrentCulture);
            string tempString = subStringsValue.Substring(subIndex + subString.Length);
            index = tempString.IndexOf("(", StringComparison.CurrentCulture);
            string valuesSubstring = tempString.Substring(index + 1);
            // index is found in subStringsValue but applied to valuesSubstring, which begins 10
            // characters later (SUBSTRING plus '('); subtracting 11 therefore also drops the comma
            // before CHARINDEX. In the example CHARINDEX sits at 23, giving length 12 and the text
            // 'Cat','Q1',1.
            index = subStringsValue.IndexOf(charIndex, StringComparison.CurrentCulture);
            charIndexString = valuesSubstring.Substring(0, index - charIndex.Length - 2);

            string[] subArray = charIndexString.Replace("'", "").Split(',');
            subStringModel.ParentToken = subArray[0];
            subStringModel.QuestionToken = subArray[1];
            subStringModel.SubStringPosition = subArray[2];

            // This half works on the whole query after CHARINDEX(: every ')', both tokens, quotes
            // and commas are stripped, which for the example leaves --1, that is search character,
            // sign and digit.
            index = query.IndexOf(charIndex, StringComparison.CurrentCulture);
            string tempString2 = query.Substring(index + charIndex.Length + 1).Replace(")", "").Replace(subStringModel.ParentToken, "").Replace(subStringModel.QuestionToken, "").Replace("'", "").Replace(",", "").Trim();
            // Two commas are inserted counting from the right: --1 becomes --,1 and then -,-,1,
            // which splits into search character -, sign - and number 1.
            string tempString3 = tempString2.Insert(tempString2.Length - 1, ",");
            string[] subArray2 = tempString3.Insert(tempString3.Length - 3, ",").Split(',');
            subStringModel.CharIndexChar = subArray2[0];
            subStringModel.AddOrRemoveSign = subArray2[1];
            subStringModel.AddOrRemoveNumber = subArray2[2];

            return subStringModel;
        }

        /// <summary>
        /// Builds the executable form of one stored query. Token calls are resolved against
        /// formSubmission, formCategory is used to detect duplicate entries, and sortOrder picks
        /// the entry whose answers apply. Answer values are parked as numbered placeholders during
        /// the keyword rewrites and put back at the end.
        /// </summary>
        public async Task<string> GetFormattedExecutableQuery(FormSubmission formSubmission, FormSubmissionCategory formCategory, string query, int sortOrder = 0)
        {
            try
            {
                string originalQuery = query;
                List<QueryKeyValues> keyValuesPair = new List<QueryKeyValues>();

                #region Code Update for the Categories with Multiple entry

                // First() throws for a category with no questions; the outer catch then returns
                // the query unchanged.
                FormSubmissionQuestion initQuestion = formCategory.FormSubmissionQuestions.First();
                List<List<FormSubmissionQuestion>> updatedQuestions = new List<List<FormSubmissionQuestion>>();

                // Entries are recognised by the first question's token repeating, and the
                // questions are taken to be stored entry by entry: 6 questions with that token
                // appearing 3 times give batchSize 3, questionSize 2 and batches [0,1], [2,3],
                // [4,5]. updatedQuestions otherwise stays empty, which turns off every batch
                // lookup below.
                if (formCategory.DuplicateEnabled && formCategory.FormSubmissionQuestions.Count(a => a.Token == initQuestion.Token) > 1)
                {
                    batchSize = formCategory.FormSubmissionQuestions.Count(a => a.Token == initQuestion.Token);
                    questionSize = formCategory.FormSubmissionQuestions.Count() / batchSize;

                    for (int i = 0; i <= batchSize - 1; i++)
                    {
                        if (i == 0)
                        {
                            updatedQuestions.AddRange(new List<List<FormSubmissionQuestion>> { formCategory.FormSubmissionQuestions.Take(questionSize).ToList() });
                        }
                        else
                        {
                            updatedQuestions.AddRange(new List<List<FormSubmissionQuestion>> { formCategory.FormSubmissionQuestions.Skip(questionSize * i).Take(questionSize).ToList() });
                        }

                    }
                }

                #endregion


                #region GetFormattedQuery
                // All three match collections come from the query before any rewriting; their
                // counts only bound the loops, and each iteration searches for the first remaining
                // occurrence instead of using the match positions.
                string dbo = "dbo.";
                string subString = "SUBSTRING";
                string rtrim = "Rtrim";
                string charIndex = "CHARINDEX";
                MatchCollection matches = Regex.Matches(query, dbo);
                DebugLog.WriteLine("String Count | " + matches.Count.ToString());
                MatchCollection matchesRtrims = Regex.Matches(query, rtrim);
                DebugLog.WriteLine("String Count | " + matchesRtrims.Count.ToString());
                MatchCollection matchesSubstring = Regex.Matches(query, subString);
                DebugLog.WriteLine("String Count | " + matchesSubstring.Count.ToString());
                int index;
                if (matches.Count > 0)
                {
                    // Each handled token is removed from query, by a placeholder or by the user
                    // id, so IndexOf moves on to the next unhandled dbo.; once identical tokens
                    // have been replaced together, later iterations find -1 and do nothing.
                    for (int i = 0; i < matches.Count; i++)
                    {
                        index = query.IndexOf(dbo, StringComparison.CurrentCulture);

                        if (index != -1)
                        {
                            try
                            {
                                string queryString = query.Substring(index);

                                // The token runs to its first ')'. If replace appears before that
                                // parenthesis, the ')' found closes the inner call, so the cut
                                // moves to the next ')' to include the outer one.
                                int closeIndex = queryString.IndexOf(")", StringComparison.CurrentCulture);
                                if (closeIndex != -1 && queryString.Substring(0, closeIndex).ToLower().Contains("replace"))
                                    closeIndex = queryString.IndexOf(")", closeIndex + 1, StringComparison.CurrentCulture);
                                queryString = queryString.Substring(0, closeIndex + 1);
                                
                                
                                
                                DebugLog.WriteLine("ReplacementString String | " + queryString);

                                // A guid token is replaced directly by the current user id in
                                // quotes, not by a placeholder; nulling queryString skips the
                                // answer lookup and placeholder steps below.
                                if(queryString.ToLower().Contains("guid"))
                                {
                                    var user = await _systemUserService.GetCurrentUser();
                                    if (user != null)
                                        query = query.Replace(queryString, "'" + user.UserId + "'");
                                    queryString = null;
                                    DebugLog.WriteLine($"query  | {query}");
                                }
                                
                                
                                
                                string replacementString = string.Empty;

                                FormTokenModel formTokenModel = !string.IsNullOrEmpty(queryString) ? GetTokenModel(queryString) : null;
                                if (formTokenModel != null)
                                {
                                    // The parent token selects a category and the question token a
                                    // question within it; either may be missing, which leads to an
                                    // empty answer.
                                    var category = formSubmission?.FormSubmissionCategories.Find(x => x.Token.Equals(formTokenModel.ParentToken));
                                    FormSubmissionQuestion question = category?.FormSubmissionQuestions.Find(x => x.Token.Equals(formTokenModel.QuestionToken));
                                    // With duplicate entries, each batch that holds a question of
                                    // the requested sortOrder supplies its own question with the
                                    // same token instead; when several batches qualify, the last
                                    // one wins.
                                    if (updatedQuestions != null && updatedQuestions.Count > 0)
                                    {
                                        for(int k = 0; k < batchSize; k++)
                                        {
                                            FormSubmissionQuestion updatedQuestion = updatedQuestions[k]?.Find(a => a.SortOrder == sortOrder);
                                            if (updatedQuestion != null && updatedQuestion.SortOrder == sortOrder)
                                            {
                                                FormSubmissionQuestion updatedQuestion2 = updatedQuestions[k]?.Find(x => x.Token.Equals(formTokenModel.QuestionToken));
                                                if (updatedQuestion2 != null)
                                                    question = updatedQuestion2;
                                            }
                                        }
                                    }
                                    string answer = question?.FormSubmissionAnswer.AnswerValue;

                                    if (!string.IsNullOrEmpty(answer))
                                    {
                                        // An empty SplitChar gives the default char, and then the
                                        // whole answer is used. Otherwise Position is 1-based:
                                        // answer 10-20-30 with split - and position 2 gives 20. A
                                        // missing Position becomes 0, and both it and a position
                                        // past the pieces throw and give an empty value; a
                                        // non-numeric Position throws before the inner try, and
                                        // the per-token catch leaves the token in place.
                                        char splitChar = formTokenModel.SplitChar.ToCharArray().FirstOrDefault();
                                        int position = string.IsNullOrEmpty(formTokenModel.Position) ? 0 : Convert.ToInt32(formTokenModel.Position);
                                        try
                                        {
                                            replacementString = splitChar == default(char) ? answer : answer.Split(splitChar)[position - 1];
                                        }
                                        catch (Exception ex)
                                        {
                                            replacementString = string.Empty;
                                            DebugLog.WriteLine(ex.Message);
                                            DebugLog.WriteTitle("POSITION INDEX VALUE NOT AVAILABLE IN ANSWER");
                                        }

                                        // The value is trimmed, its single quotes are doubled and
                                        // it is wrapped in quotes, so it's becomes 'it''s'.
                                        replacementString = "'" + replacementString.Trim().Replace("'", "''") + "'";
                                    }
                                    else if (query.ToLower().Contains("case"))
                                    {
                                        replacementString = "'" + formTokenModel.ParentToken + "," + formTokenModel.QuestionToken + "'";
                                    }
                                    else
                                        replacementString = "''";
                                }

                                // The token becomes {n}, where n is the number of values stored so
                                // far, and its value is kept aside. Values go back in only after
                                // all keyword rewrites, so answer text containing +, len(, isnull,
                                // top, getdate() or result is neither altered nor tested by them.
                                // string.Replace swaps every identical copy of the token at once,
                                // and a failed parse stores an empty value, so that token simply
                                // disappears.
                                if (!string.IsNullOrEmpty(queryString))
                                {
                                    query = query.Replace(queryString, "{" + keyValuesPair.Count + "}");
                                    QueryKeyValues queryKeyValues = new QueryKeyValues()
                                    {
                                        ReplacementString = queryString,
                                        Position = keyValuesPair.Count.ToString(),
                                        Value = replacementString.Trim()
                                    };
                                    keyValuesPair.Add(queryKeyValues);
                                }

                                // Because answers are still placeholders at this point, a + inside
                                // an answer survives this conversion.
                                query = query.Replace("+", "||");
                            }
                            catch (Exception ex)
                            {
                                DebugLog.WriteLine(ex.Message);
                            }
                        }
                    }
                }

                // Runs only when Rtrim, SUBSTRING and CHARINDEX are all present after token
                // substitution. Each iteration takes the text from the first remaining Rtrim to
                // the end of the query, so the whole tail is replaced by Rtrim('value') and the
                // expression is expected to end the query.
                if (matchesRtrims.Count > 0 && query.Contains(subString) && query.Contains(charIndex))
                {
                    for (int i = 0; i < matchesRtrims.Count; i++)
                    {
                        var data = query.IndexOf(rtrim, StringComparison.CurrentCulture);
                        if (data != -1)
                        {
                            try
                            {
                                string queryString = query.Substring(data);
                                DebugLog.WriteLine("ReplacementString String | " + queryString);
                                string replacementString = string.Empty;

                                SubStringModel subStringModel = GetSubStringModel(queryString);
                                if (subStringModel != null)
                                {
                                    var category = formSubmission?.FormSubmissionCategories.Find(x => x.Token.Equals(subStringModel.ParentToken));
                                    FormSubmissionQuestion question = new FormSubmissionQuestion();
                                    question = category?.FormSubmissionQuestions.Find(x => x.Token.Equals(subStringModel.QuestionToken));
                                    // Unlike the token loop, batches are consulted only when the
                                    // direct lookup found nothing, and a qualifying batch without
                                    // the token sets question back to null.
                                    if (question == null && updatedQuestions != null && updatedQuestions.Count > 0)
                                    {
                                        for (int k = 0; k < batchSize; k++)
                                        {
                                            FormSubmissionQuestion updatedQuestion = updatedQuestions[k]?.Find(a => a.SortOrder == sortOrder);
                                            if (updatedQuestion != null && updatedQuestion.SortOrder == sortOrder)
                                            {
                                                question = updatedQuestions[k]?.Find(x => x.Token.Equals(subStringModel.QuestionToken));
                                            }
                                        }
                                    }
                                    string answer = question?.FormSubmissionAnswer.AnswerValue;

                                    if (!string.IsNullOrEmpty(answer))
                                    {
                                        // The value starts at the 1-based position, and its length
                                        // is the 0-based index of the search character in the
                                        // answer, minus or plus the number: answer AB-CD with
                                        // position 1, char -, sign - and number 1 gives index 2
                                        // and length 1, so A. A missing search character gives
                                        // index -1, so with the minus sign the length is negative
                                        // and Substring throws into the catch below, leaving that
                                        // Rtrim text unchanged.
                                        int position = Convert.ToInt32(subStringModel.SubStringPosition);
                                        string charIndexString = subStringModel.CharIndexChar;
                                        int charIndex2 = answer.IndexOf(charIndexString, StringComparison.CurrentCulture);
                                        int number = Convert.ToInt32(subStringModel.AddOrRemoveNumber);
                                        if (subStringModel.AddOrRemoveSign == "-")
                                        {
                                            replacementString = answer.Substring(position - 1, charIndex2 - number);
                                        }
                                        else
                                        {
                                            replacementString = answer.Substring(position - 1, charIndex2 + number);
                                        }
                                        // The value is not trimmed here; the Rtrim call that is
                                        // rebuilt around it stays in the query.
                                        replacementString = "'" + replacementString.Replace("'", "''") + "'";
                                    }
                                    else
                                    {
                                        if (query.ToLower().Contains("case"))
                                        {
                                            replacementString = "'" + subStringModel.ParentToken + "," + subStringModel.QuestionToken + "'";
                                        }
                                        else
                                            replacementString = "''";

                                    }
                                }
                                // Rebuilds the call as Rtrim('value') in place of the whole tail
                                // taken from Rtrim onward.
                                string originalString = rtrim + "(" + replacementString + ")";
                                query = query.Replace(queryString, originalString);

                                query = query.Replace("+", "||");

                            }
                            catch (Exception ex)
                            {
                                DebugLog.WriteLine(ex.Message);
                            }
                        }

                    }
                }

                // Handles SUBSTRING with CHARINDEX outside Rtrim. The CHARINDEX test is made once,
                // on the query left by the Rtrim block; if that block already consumed the
                // expression, IndexOf finds no SUBSTRING and nothing happens.
                if (matchesSubstring.Count > 0 && query.Contains(charIndex))
                {
                    for (int i = 0; i < matchesSubstring.Count; i++)
                    {
                        var data = query.IndexOf(subString, StringComparison.CurrentCulture);
                        if (data != -1)
                        {
                            try
                            {
                                string queryString = query.Substring(data);
                                DebugLog.WriteLine("ReplacementString String | " + queryString);
                                string replacementString = string.Empty;

                                SubStringModel subStringModel = GetSubStringModel(queryString);
                                if (subStringModel != null)
                                {
                                    var category = formSubmission?.FormSubmissionCategories.Find(x => x.Token.Equals(subStringModel.ParentToken));
                                    FormSubmissionQuestion question = new FormSubmissionQuestion();
                                    question = category?.FormSubmissionQuestions.Find(x => x.Token.Equals(subStringModel.QuestionToken));
                                    if (question == null && updatedQuestions != null && updatedQuestions.Count > 0)
                                    {
                                        for (int k = 0; k < batchSize; k++)
                                        {
                                            FormSubmissionQuestion updatedQuestion = updatedQuestions[k]?.Find(a => a.SortOrder == sortOrder);
                                            if (updatedQuestion != null && updatedQuestion.SortOrder == sortOrder)
                                            {
                                                question = updatedQuestions[k]?.Find(x => x.Token.Equals(subStringModel.QuestionToken));
                                            }
                                        }
                                    }
                                    string answer = question?.FormSubmissionAnswer.AnswerValue;

                                    if (!string.IsNullOrEmpty(answer))
                                    {
                                        int position = Convert.ToInt32(subStringModel.SubStringPosition);
                                        string charIndexString = subStringModel.CharIndexChar;
                                        int charIndex2 = answer.IndexOf(charIndexString, StringComparison.CurrentCulture);
                                        int number = Convert.ToInt32(subStringModel.AddOrRemoveNumber);
                                        if (subStringModel.AddOrRemoveSign == "-")
                                        {
                                            // The value is taken from index 0, with length equal
                                            // to the search character's 0-based index minus or
                                            // plus the number: answer AB-CD with char -, sign +
                                            // and number 1 gives length 3, so AB-.
                                            replacementString = answer.Substring(0, charIndex2 - number);
                                        }
                                        else
                                        {
                                            replacementString = answer.Substring(0, charIndex2 + number);
                                        }
                                        replacementString = "'" + replacementString.Trim().Replace("'", "''") + "'";
                                    }
                                    else if (query.ToLower().Contains("case"))
                                    {
                                        replacementString = "'" + subStringModel.ParentToken + "," + subStringModel.QuestionToken + "'";
                                    }
                                    else
                                        replacementString = "''";
                                }
                                // The tail from SUBSTRING to the end of the query is replaced by
                                // the quoted value alone, with no call around it.
                                string originalString = replacementString.Trim();
                                query = query.Replace(queryString, originalString);

                                query = query.Replace("+", "||");
                            }
                            catch (Exception ex)
                            {
                                DebugLog.WriteLine(ex.Message);
                            }
                        }
                    }
                }

                // SUBSTRING without CHARINDEX stays a function call but is renamed SUBSTR;
                // replacing within the tail from the first occurrence renames every later
                // occurrence as well.
                if (matchesSubstring.Count > 0 && !query.Contains(charIndex))
                {
                    var dataSubString = query.IndexOf(subString, StringComparison.CurrentCulture);
                    if (dataSubString != -1)
                    {
                        string queryString = query.Substring(dataSubString);
                        string updatedQueryString = queryString;
                        updatedQueryString = updatedQueryString.Replace(subString, "SUBSTR");
                        query = query.Replace(queryString, updatedQueryString);

                        query = query.Replace("+", "||");
                    }


                }
                #endregion

                #region Species Keyword Applying Logic Starts From Here Need To Pass JobFrom Id

                // Applies only when the submission's entity type name equals JobForm, ignoring
                // case. The chain finds the job form by ServerId, then the job by that form's
                // JobId, then the same job again by its local Id; a missing record, a null
                // formSubmission or a null EntityType throws into the outer catch.
                if (query.ToLower().Contains(":jobid:") && formSubmission.EntityType.ToLower().Equals(typeof(JobForm).Name.ToLower()))
                {
                    var serverJobFormId = formSubmission.EntityId;
                    var jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.ServerId == serverJobFormId);
                    var job = await _jobRepository.FirstOrDefaultAsync(a => a.ServerId == jobForm.JobId);
                    var currentJob = await _jobRepository.FirstOrDefaultAsync(a => a.Id == job.Id);
                    query = query.ApplySubstitutionWithKeyword(":jobid:", currentJob.JobNumber.ToString());
                }

                #endregion

                // The current user id replaces :userid:; with no current user the keyword stays in
                // the query.
                if (query.ToLower().Contains(":userid:"))
                {
                    var user = await _systemUserService.GetCurrentUser();
                    if (user != null)
                        query = query.ApplySubstitutionWithKeyword(":userid:", user.UserId);
                }

                // Both getdate() and :date: become today's local date formatted month/day/year by
                // strftime; when both appear, getdate() is chosen as the key.
                if (query.ToLower().Contains("getdate()") || query.ToLower().Contains(":date:"))
                {
                    var key = query.ToLower().Contains("getdate()") ? "getdate()" : ":date:";

                    query = query.ApplySubstitutionWithKeyword(key, "strftime('%m/%d/%Y', date('now', 'localtime'))");
                }
                if (query.ToLower().Contains("len(") || query.ToLower().Contains("len ("))
                {
                    // The word boundary keeps names that only end in len, such as strlen, from
                    // being changed, and spaces before the parenthesis are matched too.
                    query = Regex.Replace(query, @"\blen\s*\(", "length(", RegexOptions.IgnoreCase);
                }
                if (query.ToLower().Contains("isnull"))
                {
                    // There is no word boundary here, so every isnull, in any case, becomes
                    // ifnull.
                    query = Regex.Replace(query, "isnull", "ifnull", RegexOptions.IgnoreCase);
                }
                if (query.Contains("+"))
                {
                    query = query.Replace("+", "||");
                }
                // The test is a plain substring match on the lowered query; the rewrite itself is
                // done by UpdateQueryWithTopKeywordSupport.
                if (query.ToLower().Contains("top"))
                {
                    query = query.UpdateQueryWithTopKeywordSupport();
                }
                // A query that mentions result anywhere, in any case, gets no alias. Otherwise
                // AddResultAlias puts AS Result before each top-level FROM; answer values are
                // still placeholders here, so their text cannot affect this test.
                if (!(query.ToLower().Contains("as result")) && !(query.ToLower().Contains("result")))
                {
                    query = AddResultAlias(query);
                }
                // A query with no FROM at all got nothing from AddResultAlias and has the alias
                // appended at its end; one whose only FROM lies inside parentheses gets no alias.
                if (!(query.ToLower().Contains("as result")) && !(query.ToLower().Contains("result")) && !(query.ToLower().Contains("from")))
                {
                    query += "AS Result";
                }
                DebugLog.WriteLine($"[QUERY] || {query}");

                // Placeholders are filled in the order they were created, {0} first.
                if (keyValuesPair.Count > 0)
                {
                    foreach (QueryKeyValues keyValuesPairModel in keyValuesPair)
                    {
                        query = query.ReplaceKeywordWithoutToLowerOperation("{" + keyValuesPairModel.Position + "}", keyValuesPairModel.Value);
                    }
                }

                DebugLog.WriteLine($"[ORIGINAL QUERY] || {originalQuery}");
                DebugLog.WriteLine($"[FINAL QUERY] || {query}");

                originalQuery = null;
                keyValuesPair = null;
                updatedQuestions = null;
                dbo = null;
                subString = null;
                rtrim = null;
                charIndex = null;
                matches = null;
                matchesRtrims = null;
                matchesSubstring = null;

            }
            catch (Exception ex)
            {
                // On failure the query is returned as rewritten so far; if the failure came after
                // the token loop, it still holds {n} placeholders instead of answer values.
                DebugLog.WriteLine(ex.Message);
            }
            DebugLog.WriteLine("Executable Query | " + query);

            return query;
        }

        /// <summary>
        /// Scans the query once with a pattern that matches whole quoted literals, parentheses and
        /// the word from, so parentheses and from inside a literal are consumed as part of that
        /// literal. Depth counts open parentheses, and each from at depth 0 is recorded. Inserting
        /// from the last index backward keeps earlier indexes valid: SELECT a FROM t becomes SELECT
        /// a AS Result FROM t, and every top-level FROM gets the alias.
        /// </summary>
        private static string AddResultAlias(string query)
        {
            int depth = 0;
            List<int> fromIndexes = new List<int>();
            foreach (Match match in Regex.Matches(query, @"'[^']*'|\(|\)|\bfrom\b", RegexOptions.IgnoreCase))
            {
                if (match.Value == "(")
                    depth++;
                else if (match.Value == ")")
                    depth--;
                else if (depth == 0 && !match.Value.StartsWith("'"))
                    fromIndexes.Add(match.Index);
            }
            for (int i = fromIndexes.Count - 1; i >= 0; i--)
                query = query.Insert(fromIndexes[i], "AS Result ");
            return query;
        }

        /// <summary>
        /// Substitutes answers for grid questions: each dbo. token is parsed with GetTokenModel and
        /// its answer goes straight into the query, with no placeholders, batch handling or keyword
        /// rewrites. queryString is a working copy in which each handled token becomes the quoted
        /// answer, so the next IndexOf finds the next token, while the real query is edited
        /// separately. Errors are logged and leave that token as it was.
        /// </summary>
        public string GetFormattedGridQuestionQuery(FormSubmission formSubmission, FormSubmissionCategory formCategory, string query)
        {
            try
            {
                #region GetFormattedQuery
                string dbo = "dbo.";
                MatchCollection matches = Regex.Matches(query, dbo);
                DebugLog.WriteLine("String Count | " + matches.Count.ToString());
                string queryString = query;
                for (int i = 0; i < matches.Count; i++)
                {
                    var data = queryString.IndexOf(dbo, StringComparison.CurrentCulture);
                    if (data != -1)
                    {
                        try
                        {
                            string tokenQuery = queryString.Substring(data);
                            // Here the token always ends at its first ')', with no extension for a
                            // nested replace.
                            int indexOfBracket = tokenQuery.IndexOf(")", StringComparison.CurrentCulture);
                            tokenQuery = tokenQuery.Substring(0, indexOfBracket + 1);
                            DebugLog.WriteLine("ReplacementString String | " + tokenQuery);
                            string replacementString = tokenQuery;
                            // When the token contains ## markers, only the span from the first ##
                            // to the last ## inclusive is replaced in the query, and the answer
                            // goes in unquoted because the quotes around the span remain:
                            // dbo.Fn('##Cat##','##Q1##') becomes dbo.Fn('42') for answer 42.
                            int indexOfDoubleHash = replacementString.IndexOf("##", StringComparison.CurrentCulture);
                            if (indexOfDoubleHash != -1)
                            {
                                replacementString = replacementString.Substring(indexOfDoubleHash);
                                int endIndex = replacementString.LastIndexOf("##", StringComparison.CurrentCulture);
                                if (endIndex != -1)
                                {
                                    replacementString = replacementString.Substring(0, endIndex + 2);
                                }
                            }

                            DebugLog.WriteLine("Token String | " + replacementString);

                            var id = string.Empty;
                            FormTokenModel formTokenModel = GetTokenModel(tokenQuery);
                            if (formTokenModel != null)
                            {
                                var category = formSubmission?.FormSubmissionCategories.Find(x => x.Token.Equals(formTokenModel.ParentToken));
                                var question = category?.FormSubmissionQuestions.Find(x => x.Token.Equals(formTokenModel.QuestionToken));
                                // A failed parse leaves id empty, and a missing category, question
                                // or answer value makes it null; with ## markers a null id removes
                                // the span, and without them the token becomes ''.
                                id = question?.FormSubmissionAnswer.AnswerValue?.Trim();
                            }

                            // The working copy always has the whole token replaced so the search
                            // advances; the real query has the ## span or the whole token
                            // replaced, with single quotes in the answer doubled.
                            queryString = queryString.Replace(tokenQuery, "'" + id?.Trim() + "'");
                            query = query.Replace(replacementString, indexOfDoubleHash != -1 ? id?.Trim().Replace("'", "''") : "'" + id?.Trim().Replace("'", "''") + "'");

                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);

            }
            DebugLog.WriteLine("Data Grid Question Query | " + query);

            return query;
        }
        #endregion
        #endregion

    }
}
