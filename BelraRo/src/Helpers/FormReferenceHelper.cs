/*
 * Builds a short text reference for a form submission from its answers, and recomputes that
 * reference for stored submissions. UpdateFormReference loads each submission's categories,
 * questions and the form's ordered question tokens, then calls GenerateFormReference and saves the
 * submission. GenerateFormReference chooses questions by token, or takes the first three when
 * there are no tokens, and turns their answers into space-terminated text. For placeholder tokens
 * it also calls the job, username, date-created and submission-id helpers. Every piece is recorded
 * with its token in the shared tempQuestionList field, and when tokens exist the final string is
 * rebuilt from that list in token order, so the helpers must run between the question loop and
 * that rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Extensions;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BelraRo.Helpers
{
    public class FormReferenceHelper : IFormReferenceHelper
    {
        /// <summary>
        /// Holds each text piece added to the reference, paired with the token it came from.
        /// GenerateFormReference replaces it with a new list at the start of each call, and every
        /// helper below appends to it. Calling a helper on its own therefore adds to the list left
        /// by the last GenerateFormReference call. When the form has tokens, this list, not the
        /// running string, decides the final reference.
        /// </summary>
        private List<SortOrderModel> tempQuestionList = new List<SortOrderModel>();

        public FormReferenceHelper()
        {
        }

        /// <summary>
        /// Recomputes and saves the reference for every stored submission. The loop runs on the
        /// main thread and is awaited, so the task completes after the saves.
        /// </summary>
        public async Task UpdateFormReference()
        {
            try
            {
                // Without the container no repository can be resolved, so the method ends without
                // touching any submission.
                if (AppContextHelper.AppContainer == null)
                {
                    return;
                }
                var formSubmissionRepository = AppContextHelper.AppContainer.Resolve<IFormSubmissionRepository>();
                var formSubmissionService = AppContextHelper.AppContainer.Resolve<IFormSubmissionService>();
                var formSubmissionCategoryRepository = AppContextHelper.AppContainer.Resolve<IFormSubmissionCategoryRepository>();
                var userFormRepository = AppContextHelper.AppContainer.Resolve<IUserFormRepository>();
                var jobFormRepository = AppContextHelper.AppContainer.Resolve<IJobFormRepository>();
                var formSubmissions = await formSubmissionRepository.AllAsync();
                // The loop runs on the main thread and is awaited, so exceptions thrown inside it
                // reach the surrounding try/catch.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // A null or empty result skips the loop entirely, so nothing is saved.
                    if (formSubmissions != null && formSubmissions.Count > 0)
                    {
                        // Each submission is awaited before the next starts. The catch sits
                        // outside the loop, so an exception in one submission stops all that
                        // follow, while those already saved stay saved.
                        foreach (var submission in formSubmissions)
                        {
                            // Stays empty when the linked form record is not found, which makes
                            // GenerateFormReference fall back to the first three questions.
                            List<string> questionTokens = new List<string>();

                            // Only an EntityType of exactly "UserForm" selects the user-form
                            // lookup; any other value, including null, is treated as a job form.
                            // Both lookups match the submission's EntityId against the form
                            // record's local Id.
                            if (submission.EntityType == nameof(UserForm))
                            {
                                var userForm = await userFormRepository.FirstOrDefaultAsync(a =>
                                    a.Id == submission.EntityId);

                                if (userForm != null)
                                {
                                    // The tokens come from the form definition through the
                                    // service, and their order later decides the order of pieces
                                    // in the reference.
                                    questionTokens =
                                        await formSubmissionService.GetListOfQuestionTokens(userForm.FormId);
                                }
                            }
                            else
                            {
                                var jobForm = await jobFormRepository.FirstOrDefaultAsync(a =>
                                    a.Id == submission.EntityId);

                                if (jobForm != null)
                                {
                                    questionTokens =
                                        await formSubmissionService.GetListOfQuestionTokens(jobForm.FormId);
                                }
                            }

                            var submissionCategories = await formSubmissionCategoryRepository.FindAsync(a =>
                                a.FormSubmissionId == submission.Id);

                            // When the repository returns null, whatever categories the submission
                            // already carries are kept.
                            if (submissionCategories != null)
                            {
                                // Sorting by SortOrder sets the order in which
                                // GenerateFormReference walks the categories, which decides which
                                // questions the first-three fallback takes.
                                submission.FormSubmissionCategories = submissionCategories.OrderBy(a => a.SortOrder)
                                    .ToList();
                            }

                            if (submission.FormSubmissionCategories != null &&
                                submission.FormSubmissionCategories.Count > 0)
                            {
                                foreach (var category in submission.FormSubmissionCategories)
                                {
                                    var questionList = await formSubmissionService.LoadQuestionsForFormSubmission(
                                        category.OriginalCategoryId, category.FormSubmissionId);

                                    // Loaded questions are attached only to categories that have
                                    // none; a category that already holds questions keeps them.
                                    if (category.FormSubmissionQuestions == null)
                                    {
                                        category.FormSubmissionQuestions = questionList.ToList();
                                    }
                                    else
                                    {
                                        category.FormSubmissionQuestions.OrderBy(a => a.SortOrder);
                                    }
                                }

                                // The reference is regenerated only when the submission has at
                                // least one category; otherwise the old FormReference stays, but
                                // the submission is still saved below.
                                submission.FormReference = await GenerateFormReference(submission, questionTokens);
                            }

                            // Runs for every submission, whether or not its reference changed.
                            await formSubmissionRepository.UpdateAsync(submission);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Only the message is logged and the task completes normally, so callers cannot
                // tell that a submission failed.
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// With tokens, it takes the answers of questions whose Token is in the list, adds
        /// placeholder values such as job name or creation date, and orders all pieces by the token
        /// list. Without tokens, it uses the first three questions across all categories, in
        /// category order and then SortOrder. Each piece ends with one space, so answers "Roof" and
        /// "42" give "Roof 42 ". An exception outside the placeholder step, such as a null
        /// FormSubmissionCategories, returns an empty string.
        /// </summary>
        public async Task<string> GenerateFormReference(FormSubmission formSubmissionData,
            List<string> questionTokens)
        {
            try
            {
                DebugLog.WriteLine($@"Question Tokens | {JsonConvert.SerializeObject(questionTokens)}");
                var formReferenceString = string.Empty;
                // Resetting here drops pieces from any earlier submission, so the final rebuild
                // sees only this submission's values.
                tempQuestionList = new List<SortOrderModel>();
                // Declared outside the category loop, so the limit of three applies to the whole
                // submission, not to each category.
                int questionCount = 0;
                foreach (var category in formSubmissionData.FormSubmissionCategories)
                {
                    // If a Form Assignment has logic applied to a form where all the questions are hidden, the request back to the server comes back with no questions. 
                    // Therefore, the code below results in a runtime exception: "Object reference not set to an instance of an object" as the category.Questions
                    // will be null. Therefore we need to handle this when the count is zero.
                    var questions = new List<FormSubmissionQuestion>();
                    if (category.FormSubmissionQuestions != null)
                    {
                        // Questions are split by AllowDuplication. Each group is sorted by
                        // descending SortOrder and reduced to one question per Token, and the
                        // descending sort decides which copy of a repeated token is kept.
                        var questionsWithDuplication = category.FormSubmissionQuestions
                            .Where(x => x.AllowDuplication)
                            .OrderByDescending(x => x.SortOrder)
                            .ToList();
                        questionsWithDuplication = questionsWithDuplication.DistinctBy(x => x.Token).ToList();
                        var questionsWithNoDuplication = category.FormSubmissionQuestions
                            .Where(x => !x.AllowDuplication)
                            .OrderByDescending(x => x.SortOrder)
                            .ToList();
                        questionsWithNoDuplication = questionsWithNoDuplication.DistinctBy(x => x.Token).ToList();
                        // Non-duplicated questions come first in the combined list, so when a
                        // token appears in both groups, the lookup by token below finds the
                        // non-duplicated question.
                        questionsWithNoDuplication.AddRange(questionsWithDuplication);
                        if (questionTokens.Count == 0)
                        {
                            // Without tokens, the combined list is re-sorted ascending by
                            // SortOrder, so the fallback takes the lowest-ordered questions.
                            questions = questionsWithNoDuplication.OrderBy(x => x.SortOrder).ToList();
                        }
                        else
                        {
                            // With tokens, questions are collected in token order, and tokens that
                            // have no question in this category are skipped. For example, tokens
                            // ["B","A"] with questions A and B give [B, A].
                            foreach (var item in questionTokens)
                            {
                                var question = questionsWithNoDuplication.Where(x => x.Token == item)
                                    .FirstOrDefault();
                                if (question != null)
                                {
                                    questions.Add(question);
                                }
                            }
                        }

                        // Every question gathered from a non-empty token list passes the first
                        // test, so all of them are considered; the else branch runs only when
                        // there are no tokens.
                        for (int i = 0; i < questions.Count; i++)
                        {
                            if (questionTokens != null && questionTokens.Count > 0 &&
                                questionTokens.Contains(questions[i].Token))
                            {
                                // Answers of these types (image upload, signature, routed
                                // signature, the normal/critical/urgent boolean, instruction and
                                // file upload) never add text. The test is an exact,
                                // case-sensitive match against the enum names, and a question with
                                // no answer adds nothing.
                                if (questions[i].FormSubmissionAnswer != null &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .ImageUpload)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .Signature)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .RoutedSignature)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .BooleanNormalCriticalUrgent)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(
                                        nameof(FormAnswerValueType.Instruction)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .FileUpload)))
                                {
                                    if (questions[i].FormSubmissionAnswer.AnswerValueType ==
                                              FormAnswerValueType.Checklist.ToString())
                                    {
                                        var returnValue = "";
                                        // Checklist labels and values are paired by position. For
                                        // example, "A|B" with "1|0" gives "A#1|B#0". If there are
                                        // fewer values than labels, the missing values are left
                                        // empty.
                                        var tempentryTypes = questions[i].EntryType.Split('|');
                                        var tmpValues = questions[i].FormSubmissionAnswer.AnswerValue.Split('|');

                                        for (int j = 0; j < tempentryTypes.Count(); j++)
                                        {
                                            returnValue += tempentryTypes[j] + "#" + (j < tmpValues.Length ? tmpValues[j] : "") + "|";
                                        }

                                        // Split always yields at least one element, so the loop
                                        // appends at least "#|" and this check passes; Remove then
                                        // drops only the final "|" separator.
                                        if (!string.IsNullOrWhiteSpace(returnValue))
                                        {
                                            returnValue = returnValue?.Remove(returnValue.Length - 1);
                                            tempQuestionList.Add(new SortOrderModel()
                                            {
                                                questionToken = questions[i].Token,
                                                tokenValue = $"{returnValue} "
                                            });
                                            formReferenceString += $"{returnValue} ";
                                        }
                                    }
                                    else if (questions[i].FormSubmissionAnswer.AnswerValueType ==
                                              FormAnswerValueType.Signature.ToString())
                                    {
                                        if (!string.IsNullOrEmpty(questions[i].FormSubmissionAnswer.AnswerValue))
                                        {
                                            var x = questions[i].FormSubmissionAnswer.AnswerValue.Split('#');

                                            tempQuestionList.Add(new SortOrderModel
                                            {
                                                questionToken = questions[i].Token,
                                                tokenValue = $"{x[4]}" + "####" + $"{x[0]} "
                                            });

                                            formReferenceString += $"{x[4]}" + "####" + $"{x[0]} ";
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(questions[i].FormSubmissionAnswer.AnswerValue))
                                    {
                                        tempQuestionList.Add(new SortOrderModel()
                                        {
                                            questionToken = questions[i].Token,
                                            tokenValue = $"{questions[i].FormSubmissionAnswer.AnswerValue.Trim()} "
                                        });
                                        formReferenceString += $"{questions[i].FormSubmissionAnswer.AnswerValue.Trim()} ";
                                    }
                                }
                            }
                            else if (questionTokens.Count == 0 && questionCount < 3)
                            {
                                if (questions[i].FormSubmissionAnswer != null &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .ImageUpload)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .Signature)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .RoutedSignature)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(
                                        nameof(FormAnswerValueType.BooleanNormalCriticalUrgent)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(
                                        nameof(FormAnswerValueType.Instruction)) &&
                                    !questions[i].FormSubmissionAnswer.AnswerValueType.Equals(nameof(FormAnswerValueType
                                        .FileUpload)))
                                {
                                    if (questions[i].FormSubmissionAnswer.AnswerValueType ==
                                              FormAnswerValueType.Checklist.ToString())
                                    {
                                        var returnValue = "";
                                        var tempentryTypes = questions[i].EntryType.Split('|');
                                        var tmpValues = questions[i].FormSubmissionAnswer.AnswerValue.Split('|');

                                        for (int j = 0; j < tempentryTypes.Count(); j++)
                                        {
                                            returnValue += tempentryTypes[j] + "#" + (j < tmpValues.Length ? tmpValues[j] : "") + "|";
                                        }

                                        if (!string.IsNullOrWhiteSpace(returnValue))
                                        {
                                            returnValue = returnValue?.Remove(returnValue.Length - 1);
                                            tempQuestionList.Add(new SortOrderModel()
                                            {
                                                questionToken = questions[i].Token,
                                                tokenValue = $"{returnValue} "
                                            });
                                            formReferenceString += $"{returnValue} ";
                                        }
                                    }
                                    else if (questions[i].FormSubmissionAnswer.AnswerValueType ==
                                              FormAnswerValueType.Signature.ToString())
                                    {
                                        if (!string.IsNullOrEmpty(questions[i].FormSubmissionAnswer.AnswerValue))
                                        {
                                            var x = questions[i].FormSubmissionAnswer.AnswerValue.Split('#');

                                            tempQuestionList.Add(new SortOrderModel
                                            {
                                                questionToken = questions[i].Token,
                                                tokenValue = $"{x[4]}" + "####" + $"{x[0]} "
                                            });

                                            formReferenceString += $"{x[4]}" + "####" + $"{x[0]} ";
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(questions[i].FormSubmissionAnswer.AnswerValue))
                                    {
                                        tempQuestionList.Add(new SortOrderModel()
                                        {
                                            questionToken = questions[i].Token,
                                            tokenValue = $"{questions[i].FormSubmissionAnswer.AnswerValue.Trim()} "
                                        });
                                        formReferenceString += $"{questions[i].FormSubmissionAnswer.AnswerValue.Trim()} ";
                                    }
                                }

                                // Counted even when nothing was added, so a submission whose first
                                // three questions all have skipped types or blank answers yields
                                // an empty reference.
                                questionCount++;
                            }
                        }
                    }
                }

                // Placeholder failures are caught here, so the answers gathered so far are still
                // returned instead of an empty string.
                try
                {
                    // Get JobName
                    if (questionTokens != null && questionTokens.Count > 0 &&
                        questionTokens.Contains("##JOBNAME##"))
                    {
                        formReferenceString = await GenerateJobNameAndOrJobNumber(formSubmissionData,
                            formReferenceString, true, false, false);
                    }

                    // Get Job Number
                    if (questionTokens != null && questionTokens.Count > 0 &&
                        questionTokens.Contains("##JOBNUMBER##"))
                    {
                        formReferenceString = await GenerateJobNameAndOrJobNumber(formSubmissionData,
                            formReferenceString, false, true, false);
                    }

                    if (questionTokens != null && questionTokens.Count > 0)
                    {
                        if (questionTokens.Contains("##JOBNAMEANDNUMBER##"))
                        {
                            formReferenceString = await GenerateJobNameAndOrJobNumber(formSubmissionData,
                                formReferenceString, false, false, true);
                        }
                    }

                    if (questionTokens != null && questionTokens.Count > 0)
                    {
                        if (questionTokens.Contains("##ORIGINALUSERNAME##"))
                        {
                            formReferenceString = await GetUsername(formReferenceString, "##ORIGINALUSERNAME##");
                        }
                    }

                    if (questionTokens != null && questionTokens.Count > 0)
                    {
                        if (questionTokens.Contains("##DATECREATED##"))
                        {
                            formReferenceString = GetDateCreated(formSubmissionData, formReferenceString);
                        }
                    }

                    if (questionTokens != null && questionTokens.Count > 0)
                    {
                        if (questionTokens.Contains("##SUBMISSIONID##"))
                        {
                            formReferenceString = AddSubmissionId(formSubmissionData, formReferenceString);
                        }
                    }

                    // Move the code below here as it is order dependent.
                    if (questionTokens != null && questionTokens.Count > 0)
                    {
                        // This step discards the running string and rebuilds it from
                        // tempQuestionList in token order, using the first entry recorded for each
                        // token and skipping tokens that have none. For example, tokens
                        // ["##JOBNUMBER##","Q1"] with job number "J-100" and Q1 answered "Roof"
                        // give "J-100 Roof ".
                        formReferenceString = string.Empty;
                        foreach (var item in questionTokens)
                        {
                            var dto = tempQuestionList.Where(x => x.questionToken.Equals(item)).FirstOrDefault();
                            if (dto != null)
                            {
                                formReferenceString += dto.tokenValue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the string as built so far is returned.
                    DebugLog.WriteLine(ex.Message);
                }

                DebugLog.WriteLine($@"Form Reference : {formReferenceString}");
                return formReferenceString;
            }
            catch (Exception ex)
            {
                // Any failure outside the placeholder step yields an empty reference, and the
                // exception is not logged.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets JobName, JobNumber and JobName and Number
        /// </summary>
        public async Task<string> GenerateJobNameAndOrJobNumber(FormSubmission formSubmissionData,
            string formReferenceString, bool onlyJobName, bool onlyJobNumber, bool onlyJobNameAndNumber)
        {
            try
            {
                // Always check for JobForm first
                JobForm jobForm = null;
                IJobRepository jobRepository = null;
                if (AppContextHelper.AppContainer != null)
                {
                    var jobFormRepository = AppContextHelper.AppContainer.Resolve<IJobFormRepository>();
                    jobRepository = AppContextHelper.AppContainer.Resolve<IJobRepository>();
                    // The JobForm is matched by ServerId against the submission's EntityId, and
                    // the job by ServerId against the JobForm's JobId. Without the container, both
                    // lookups are skipped and the input string comes back unchanged.
                    jobForm = await jobFormRepository.FirstOrDefaultAsync(x => x.ServerId == formSubmissionData.EntityId);
                }

                if (jobForm != null)
                {
                    // Get Job that relates to JobForm
                    var _matchedJob = await jobRepository.FirstOrDefaultAsync(a => a.ServerId == jobForm.JobId);
                    if (_matchedJob != null)
                    {
                        // Select to ensure we are getting other elements of the Job object
                        var job = await jobRepository.FirstOrDefaultAsync(a => a.Id == _matchedJob.Id);
                        if (job != null)
                        {
                            // Only one value is added per call, even if several flags are set; the
                            // checks run name-and-number, then name, then number. For example, job
                            // number "J-100" and name "Roof" give "J-100 | Roof " for the combined
                            // token.
                            if (onlyJobNameAndNumber)
                            {
                                tempQuestionList.Add(new SortOrderModel()
                                {
                                    questionToken = "##JOBNAMEANDNUMBER##",
                                    tokenValue = $"{job.JobNumber} | {job.Name} "
                                });
                                // The value is both appended to the returned string and recorded
                                // under the placeholder token, so the final rebuild in
                                // GenerateFormReference can place it.
                                return formReferenceString += $"{job.JobNumber} | {job.Name} ";
                            }

                            if (onlyJobName)
                            {
                                tempQuestionList.Add(new SortOrderModel()
                                {
                                    questionToken = "##JOBNAME##",
                                    tokenValue = $"{job.Name} "
                                });
                                return formReferenceString += $"{job.Name} ";
                            }

                            if (onlyJobNumber)
                            {
                                tempQuestionList.Add(new SortOrderModel()
                                {
                                    questionToken = "##JOBNUMBER##",
                                    tokenValue = $"{job.JobNumber} "
                                });
                                return formReferenceString += $"{job.JobNumber} ";
                            }
                        }
                    }
                }

                // Reached when no flag is set or no JobForm or job is found; nothing is recorded
                // then, so the placeholder is skipped in the final rebuild.
                return formReferenceString;
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the string passed in is returned.
                DebugLog.WriteLine(ex.Message);
                return formReferenceString;
            }
        }

        /// <summary>
        /// Uses the stored Username preference, not the submission itself. When no user with
        /// that name or no full name is found, it falls back to the raw username, which may be
        /// empty, giving a single-space entry.
        /// </summary>
        public async Task<string> GetUsername(string formReferenceString, string token)
        {
            try
            {
                SystemUser systemUser = null;
                var username = "";
                if (AppContextHelper.AppContainer != null)
                {
                    var systemUserRepository = AppContextHelper.AppContainer.Resolve<ISystemUserRepository>();
                    var settingService = AppContextHelper.AppContainer.Resolve<ISettingService>();
                    // The username is read from the stored preferences and compared for an exact,
                    // case-sensitive match against each user's UserName.
                    username = settingService.GetPreferences(AppPreferences.Username);
                    systemUser = await systemUserRepository.FirstOrDefaultAsync(x => x.UserName.Equals(username));
                }

                if (systemUser != null && !string.IsNullOrEmpty(systemUser.FullName))
                {
                    tempQuestionList.Add(new SortOrderModel()
                    {
                        questionToken = token,
                        tokenValue = $"{systemUser.FullName} "
                    });
                    formReferenceString += $"{systemUser.FullName} ";
                }
                else
                {
                    tempQuestionList.Add(new SortOrderModel()
                    {
                        questionToken = token,
                        tokenValue = $"{username} "
                    });
                    formReferenceString += $"{username} ";
                }

                return formReferenceString;
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the string passed in is returned.
                DebugLog.WriteLine(ex.Message);
                return formReferenceString;
            }
        }

        /// <summary>
        /// Appends DateSubmitted as "yyyy-MM-dd HH:mm:ss" with 24-hour hours, so a time of 2:05:09
        /// pm appears as "14:05:09"; the ":" separator follows the current culture. Nothing is
        /// added when the submission or its date is null.
        /// </summary>
        public string GetDateSubmitted(FormSubmission formSubmissionData, string formReferenceString)
        {
            try
            {
                if (formSubmissionData != null && formSubmissionData.DateSubmitted != null)
                {
                    tempQuestionList.Add(new SortOrderModel()
                    {
                        questionToken = "##DATESUBMITTED##",
                        tokenValue = $"{formSubmissionData.DateSubmitted?.ToString("yyyy-MM-dd HH:mm:ss")} "
                    });
                    formReferenceString += $"{formSubmissionData.DateSubmitted?.ToString("yyyy-MM-dd HH:mm:ss")} ";
                }

                return formReferenceString;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                return formReferenceString;
            }
        }

        /// <summary>
        /// Uses the same format as the submitted date and records the value under "##DATECREATED##"
        /// so the final rebuild can place it.
        /// </summary>
        public string GetDateCreated(FormSubmission formSubmissionData, string formReferenceString)
        {
            try
            {
                if (formSubmissionData != null && formSubmissionData.DateCreated != null)
                {
                    tempQuestionList.Add(new SortOrderModel()
                    {
                        questionToken = "##DATECREATED##",
                        tokenValue = $"{formSubmissionData.DateCreated.ToString("yyyy-MM-dd HH:mm:ss")} "
                    });
                    formReferenceString += $"{formSubmissionData.DateCreated.ToString("yyyy-MM-dd HH:mm:ss")} ";
                }

                return formReferenceString;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                return formReferenceString;
            }
        }

        /// <summary>
        /// A FormSubmissionId of 0 counts as absent and adds nothing, so the token is then skipped
        /// in the final rebuild; an id of 512 adds "512 ".
        /// </summary>
        public string AddSubmissionId(FormSubmission formSubmissionData, string formReferenceString)
        {
            try
            {
                if (formSubmissionData != null && formSubmissionData.FormSubmissionId != 0)
                {
                    tempQuestionList.Add(new SortOrderModel()
                    {
                        questionToken = "##SUBMISSIONID##",
                        tokenValue = $"{formSubmissionData.FormSubmissionId} "
                    });
                    formReferenceString += $"{formSubmissionData.FormSubmissionId} ";
                }

                return formReferenceString;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                return formReferenceString;
            }
        }
    }
}
