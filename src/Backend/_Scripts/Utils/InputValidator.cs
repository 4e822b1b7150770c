/*
 * Checks named inputs against registered lists of conditions and keeps each input's last error
 * text. Validate trims the value, runs the conditions in order and joins the failed messages one
 * per line; with cumulate off, it stops at the first failure. ValidateAll checks every input and
 * reports whether all passed. Clear blanks the stored messages but keeps the registrations.
 */
using System;
using System.Collections.Generic;
using AiUnity.Common.Extensions;

namespace Sydenor.Utils
{
    public class InputValidator
    {
        private readonly Dictionary<string, InputFieldValidationData> inputData = new Dictionary<string, InputFieldValidationData>();

        public bool cumulate { get; set; } = true;

        public void AddValidation(string inputName, List<Condition> conditions)
        {
            // Dictionary.Add throws when the same input name is registered twice.
            inputData.Add(inputName, new InputFieldValidationData(conditions));
        }

        protected void UpdateValidation(string inputName, List<Condition> conditions)
        {
            // Unknown names are silently ignored here, while Validate throws for them.
            if (inputData.ContainsKey(inputName))
            {
                inputData[inputName] = new InputFieldValidationData(conditions);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered name; returns null when the last
        /// validation passed or none has run.
        /// </summary>
        public string GetErrorMessage(string inputName)
        {
            return inputData[inputName].message;
        }

        public bool Validate(KeyValuePair<string, string> input)
        {
            return Validate(input.Key, input.Value);
        }

        public bool Validate(string inputName, string value)
        {
            if (!inputData.ContainsKey(inputName) || inputData[inputName] == null)
            {
                throw new Exception("form validator tries to validate unregistered input");
            }

            // Conditions see the trimmed value; a null value throws NullReferenceException here.
            value = value.Trim();
            bool valid = true;
            // The message is reset first so that text from an earlier run does not linger.
            inputData[inputName].message = null;

            foreach (Condition condition in inputData[inputName].conditions)
            {
                if (!condition.Validate(value))
                {
                    InputFieldValidationData inputFieldValidationData = inputData[inputName];
                    // Appending to a null string starts from empty, so failing messages A and B
                    // build "A\nB\n", which the later Trim cuts to "A\nB".
                    inputFieldValidationData.message += condition.GetErrorMessage() + Environment.NewLine;
                    valid = false;
                    if (!cumulate) break;
                }
            }

            if (inputData[inputName].message != null)
            {
                inputData[inputName].message = inputData[inputName].message.Trim();
            }

            return valid;
        }

        public bool ValidateAll(IDictionary<string, string> inputs)
        {
            var success = true;
            foreach (KeyValuePair<string, string> inputEntry in inputs)
            {
                // The non-short-circuiting &= keeps validating the remaining inputs after a
                // failure, so every input gets its message.
                success &= Validate(inputEntry);
            }
            
            return success;
        }

        public void Clear()
        {
            foreach (string key in new List<string>(inputData.Keys))
            {
                inputData[key].message = null;
            }
        }

        /// <summary>
        /// Holds one input's conditions and its latest error message, which Validate overwrites.
        /// </summary>
        private class InputFieldValidationData
        {
            public readonly List<Condition> conditions;
            public string                   message;

            public InputFieldValidationData(List<Condition> conditions)
            {
                this.conditions = conditions;
            }
        }
    }
}
