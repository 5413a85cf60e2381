/*
 * Checks a form answer against a range after RequiredValidator's check passes. The answer's type
 * decides what the range bounds: the parsed value for numerical, currency and slider types, the
 * character count for text, and the number of comma-separated entries for file and image uploads.
 * Other types pass. Each check returns false with a user-facing message in error, or true with an
 * empty message.
 */
using System;
using System.Runtime.Versioning;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;

namespace BelraRo.Core.Validators
{
    public class MinMaxValidator : RequiredValidator
    {
        public decimal Min { get; private set; }
        public decimal Max { get; private set; }

        /// <summary>
        /// Bounds are whole numbers stored as decimal, so they compare directly with parsed values
        /// and counts. Both bounds are inclusive: a value equal to Min or Max passes.
        /// </summary>
        public MinMaxValidator(int min, int max)
        {
            Min = (decimal)min;
            Max = (decimal)max;
        }

        public override bool IsValid(FormSubmissionQuestion question, out string error, FormSubmission formSubmission = null)
        {   
            if (!base.IsValid(question, out error))
                return false;

            // The base check passes an optional question with no answer model, so such a question
            // reaches this line and throws.
            if (question.FormSubmissionAnswer == null) throw new Exception("Need ANSWER MODEL");

            switch (question.FormSubmissionAnswer.AnswerValueType)
            {
                case "Numerical":
                case "NumericalBool":
                case "NumericalSlider":
                case "NumericalBoolSlider":
                case "Currency":
                case "Slider":
                    return IsItemNumericAndValid(question, out error);
                case "Text":
                    return IsLengthValid(question, out error);
                case "FileUpload":
                case "ImageUpload":
                    return IsImagesAndFilesValid(question, out error);
                default:
                    return true;
            }
        }

        bool IsItemNumericAndValid(FormSubmissionQuestion question, out string error)
        {
            decimal nvalue = -1;
            string data = (question.FormSubmissionAnswer.AnswerValue);
            // Before parsing, values containing "####" are stripped to their digits, '.' and '-'.
            // For example, "abc####12.5" becomes "12.5".
            if (data.Contains("####"))
            {
                char[] regex = data.ToCharArray();
                data = "";
                foreach (char c in regex) {
                    if (char.IsDigit(c) || c == '.' || c == '-')
                    {
                        data += c;
                    }
                }
            }
            if (decimal.TryParse(data, out nvalue))
            {
                // With Min 0 and Max 100, "150" fails with "*Maximum 100 allowed as a value", and
                // "100" passes.
                if (nvalue < Min)
                {
                    error = $"*Minimum {Min} allowed as a value";
                    return false;
                }
                else if (nvalue > Max)
                {
                    error = $"*Maximum {Max} allowed as a value";
                    return false;
                }
            }
            else
            {
                // An unparsable value passes for every numeric type except Slider, which gets "Not
                // a valid numeric." as its error.
                if (question.FormSubmissionAnswer.AnswerValueType.Equals("NumericalBool") ||
                    question.FormSubmissionAnswer.AnswerValueType.Equals("NumericalBoolSlider") ||
                    question.FormSubmissionAnswer.AnswerValueType.Equals("NumericalSlider") ||
                    question.FormSubmissionAnswer.AnswerValueType.Equals("Currency") ||
                    question.FormSubmissionAnswer.AnswerValueType.Equals("Numerical"))
                {
                    error = "";
                    return true;
                }

                error = "Not a valid numeric.";
                return false;
            }
            error = "";
            return true;
        }

        bool IsLengthValid(FormSubmissionQuestion question, out string error)
        {
            var data = question.FormSubmissionAnswer.AnswerValue;

            // Counts characters in the answer. With Min 3, "ab" fails with "*Minimum 3 characters
            // allowed."
            if (data.Length < Min)
            {
                var character = Min == 1 ? "character" : "characters";
                error = $"*Minimum {Min} {character} allowed.";
                return false;
            }
            else if (data.Length > Max)
            {
                var character = Max == 1 ? "character" : "characters";
                error = $"*Maximum {Max} {character} allowed.";
                return false;
            }

            error = "";
            return true;
        }

        bool IsImagesAndFilesValid(FormSubmissionQuestion question, out string error)
        {
            error = "";
            string images = question.FormSubmissionAnswer.AnswerValue;
            if (!string.IsNullOrEmpty(images))
            {
                if (images.Contains(","))
                {
                    // Entries are counted by splitting on commas, so "a.jpg,b.jpg,c.jpg" counts 3.
                    // With Max 2, that answer fails. A trailing comma adds an empty entry to the
                    // count.
                    int arrLength = images.Split(',').Length;
                    if (arrLength < Min)
                    {
                        var image = Min == 1 ? "image" : "images";
                        error = $"Minimum {Min} {image} required.";
                        return false;
                    }
                    else if (arrLength > Max)
                    {
                        var image = Max == 1 ? "image" : "images";
                        error = $"Maximum {Max} {image} required.";
                        return false;
                    }
                }
                else
                {
                    // A value with no comma counts as one entry, so it fails only when Min is
                    // greater than 1.
                    if (Min > 1)
                    {
                        error = $"Minimum {Min} images required.";
                        return false;
                    }
                }
            }
            else
            {
                // An empty or null answer fails whatever Min is.
                error = $"Minimum {Min} images required.";
                return false;
            }
            return true;
        }
        
    }
}
