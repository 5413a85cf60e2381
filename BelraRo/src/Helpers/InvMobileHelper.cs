/*
 * Builds the ordered question lists for inventory count-sheet and pick-ticket forms, then turns
 * such lists into FormSubmissionQuestion records. The item builders take their answers either from
 * previously answered questions, read by position, or from a stored header-details record. They
 * also query the item repository, resolved from the app's Autofac container, for active items
 * matching the barcode. Edit mode, the lookup result or ticket ownership then decide, question by
 * question, whether a question gets a locked type variant. The Get methods map each question
 * one-to-one onto a FormSubmissionQuestion with placeholder ids and a '#'-prefixed uppercase
 * token, keeping list order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

// ReSharper disable once CheckNamespace
namespace BelraRo.Helpers
{
    public static class InvMobileHelper
    {
        /// <summary>
        /// Returns four questions in fixed order: Name, Inventory Location, Count Date and
        /// Comments. Either argument may be null. Without a header, Name and Comments answer null
        /// and Count Date falls back to today. Without a location, Inventory Location answers an
        /// empty string.
        /// </summary>
        public static List<InvQuestionItem> CreateCountSheetQuestions(InvMobile_Header invMobileHeader, InvMobile_Location invMobileLocation)
        {
            var invQuestionItemList = new List<InvQuestionItem>();

            var name = new InvQuestionItem
            {
                QuestionTitle = "Name",
                QuestionType = "Text",
                Token = "Name",
                AnswerValue = invMobileHeader?.Name,
                IsRequired = false
            };

            // Joins the location fields with pipes and a dash before the zip code. For example,
            // Name "A", Address1 "B", City "C" and ZipCode "D" give "A | B | C-D".
            var locationFormat = $"{invMobileLocation?.Name} | " +
                                 $"{invMobileLocation?.Address1} | " +
                                 $"{invMobileLocation?.City}-" +
                                 $"{invMobileLocation?.ZipCode}";

            var inventoryLocation = new InvQuestionItem
            {
                QuestionTitle = "Inventory Location",
                QuestionType = "TableList_InvMobileItemLocation",
                Token = "InventoryLocation",
                AnswerValue = invMobileLocation != null ? locationFormat : "",
                IsRequired = true
            };

            // DateCreatedLocal is used as stored. The fallback quotes the slashes so they stay
            // literal whatever the culture's date separator is, giving a two-digit month and day
            // and a four-digit year.
            var dateTime = invMobileHeader != null ? invMobileHeader.DateCreatedLocal : DateTime.Now.Date.ToString("MM'/'dd'/'yyyy");

            var countDate = new InvQuestionItem
            {
                QuestionTitle = "Count Date",
                QuestionType = "DateTime",
                Token = "CountDate",
                AnswerValue = dateTime,
                IsRequired = true
            };

            var comments = new InvQuestionItem
            {
                QuestionTitle = "Comments",
                QuestionType = "LongText",
                Token = "Comments",
                AnswerValue = invMobileHeader?.Comments,
                IsRequired = false
            };

            // This add order is the order of the returned list, and the Get methods keep it.
            invQuestionItemList.Add(name);
            invQuestionItemList.Add(inventoryLocation);
            invQuestionItemList.Add(countDate);
            invQuestionItemList.Add(comments);

            return invQuestionItemList;
        }

        /// <summary>
        /// Builds seven count-sheet item questions. When questions is supplied, its answers are
        /// read by position 0 to 6 (barcode, item, item name, UOM, quantity, area, comment), so it
        /// must hold at least seven entries in that order or indexing throws. Otherwise values come
        /// from headerDetails, and every answer is null when that is null too.
        /// </summary>
        public static async Task<List<InvQuestionItem>> CreateCountSheetItemQuestions(InvMobile_HeaderDetails headerDetails, List<FormSubmissionQuestion> questions = null, bool isEdit = false)
        {
            var invQuestionItemList = new List<InvQuestionItem>();

            // Application.Current must implement IApp, or this cast throws. The repository comes
            // from that app's container on each call.
            var repo = ((IApp)Application.Current).Container.Resolve<IInvMobileItemRepository>();
            // The barcode is both the first answer and the key for the item lookup below.
            var barcodeValue = questions != null ? questions[0].FormSubmissionAnswer.AnswerValue : headerDetails?.Barcode;
            var locked = isEdit;

            // Finds active items whose ItemNumber equals the barcode. The number of matches drives
            // the edit-mode locking of Item # and Item Name.
            var invMobileItems =
                await repo.FindAllAsync(dto => dto.ItemNumber.Equals(barcodeValue) && dto.IsActive == true);

            // The barcode is locked only in edit mode; otherwise it uses manual barcode entry.
            var barcodeQuestionType = (locked) ? "TableList_InvMobileItem_Locked" : "BarcodeManual";

            var barcodeItem = new InvQuestionItem
            {
                QuestionTitle = "Barcode",
                QuestionType = barcodeQuestionType,
                Token = "Barcode",
                AnswerValue = barcodeValue,
                IsRequired = false
            };

            var itemValue = questions != null ? questions[1].FormSubmissionAnswer.AnswerValue : headerDetails?.ItemNumber;

            // Outside edit mode, the Item # lock comes from the stored question's HasLocked flag,
            // or false when building from headerDetails.
            locked = questions != null ? questions[1].HasLocked : false;

            // In edit mode the lookup overrides that flag. No match or exactly one match locks
            // Item #, while two or more leave it as the unlocked table-list type. For example,
            // three active matches give TableList_InvMobileItem.
            if (isEdit)
            {
                if (invMobileItems == null || (invMobileItems != null && invMobileItems.Count == 0))
                {
                    locked = true;
                }

                if (invMobileItems != null && invMobileItems.Count == 1)
                {
                    locked = true;
                }

                if (invMobileItems != null && invMobileItems.Count > 1)
                {
                    locked = false;
                }
            }

            // The same variable holds each question's type in turn. Only the unlocked fallback
            // type differs per question.
            barcodeQuestionType = (locked) ? "TableList_InvMobileItem_Locked" : "TableList_InvMobileItem";

            var itemQuestion = new InvQuestionItem
            {
                QuestionTitle = "Item #",
                QuestionType = barcodeQuestionType,
                Token = "Item",
                AnswerValue = itemValue,
                IsRequired = false
            };

            var itemNameValue = questions != null ? questions[2].FormSubmissionAnswer.AnswerValue : headerDetails?.ItemName;

            // Outside edit mode, Item Name follows the stored question's HasLocked flag, or is
            // unlocked when there are no questions.
            locked = questions != null ? questions[2].HasLocked : false;

            // This rule differs from Item # only when nothing matches. With zero matches, Item #
            // is locked but Item Name stays free Text. One match locks both, and two or more
            // unlock both.
            if (isEdit)
            {
                if (invMobileItems == null || (invMobileItems != null && invMobileItems.Count == 0))
                {
                    locked = false;
                }

                if (invMobileItems != null && invMobileItems.Count == 1)
                {
                    locked = true;
                }

                if (invMobileItems != null && invMobileItems.Count > 1)
                {
                    locked = false;
                }
            }

            barcodeQuestionType = (locked) ? "TableList_InvMobileItem_Locked" : "Text";

            var itemNameQuestion = new InvQuestionItem
            {
                QuestionTitle = "Item Name",
                QuestionType = barcodeQuestionType,
                Token = "ItemName",
                AnswerValue = itemNameValue,
                IsRequired = true
            };


            var uomValue = questions != null ? questions[3].FormSubmissionAnswer.AnswerValue : headerDetails?.Uom;

            // UOM always uses the same table-list type and is never locked.
            var uomQuestionType = "TableList_InvMobileItemUom";

            var uomQuestion = new InvQuestionItem
            {
                QuestionTitle = "UOM",
                QuestionType = uomQuestionType,
                Token = "UOM",
                AnswerValue = uomValue,
                IsRequired = true
            };

            // QtyCount is turned into its string form. Because of the ?., the whole value is null
            // when headerDetails is null.
            var quantityCountedValue = questions != null ? questions[4].FormSubmissionAnswer.AnswerValue : headerDetails?.QtyCount.ToString();

            var quantityCountedQuestion = new InvQuestionItem
            {
                QuestionTitle = "Quantity Counted",
                QuestionType = "Numerical",
                Token = "QuantityCounted",
                AnswerValue = quantityCountedValue,
                IsRequired = true
            };

            var areaValue = questions != null ? questions[5].FormSubmissionAnswer.AnswerValue : headerDetails?.Area;

            // Area always uses the location-area table-list type with no locking.
            var areaQuestionType = "TableList_InvMobileItemLocationArea";

            var areaQuestion = new InvQuestionItem
            {
                QuestionTitle = "Area",
                QuestionType = areaQuestionType,
                Token = "Area",
                AnswerValue = areaValue,
                IsRequired = false
            };

            var commentsValue = questions != null ? questions[6].FormSubmissionAnswer.AnswerValue : headerDetails?.Comments;

            var commentsQuestion = new InvQuestionItem
            {
                QuestionTitle = "Comment",
                QuestionType = "LongText",
                Token = "Comment",
                AnswerValue = commentsValue,
                IsRequired = false
            };

            // This order matches positions 0 to 6 read from questions above. Changing one without
            // the other would read answers into the wrong questions.
            invQuestionItemList.Add(barcodeItem);
            invQuestionItemList.Add(itemQuestion);
            invQuestionItemList.Add(itemNameQuestion);
            invQuestionItemList.Add(uomQuestion);
            invQuestionItemList.Add(quantityCountedQuestion);
            invQuestionItemList.Add(areaQuestion);
            invQuestionItemList.Add(commentsQuestion);

            return invQuestionItemList;
        }

        /// <summary>
        /// Builds eight pick-ticket item questions. When questions is supplied, it is read by
        /// position 0 to 7 and must hold at least eight entries. In edit mode, several fields lock
        /// when the header details' AuditPersonnelKey differs from the current user's UserId.
        /// </summary>
        public static async Task<List<InvQuestionItem>> CreatePickTicketItemQuestions(InvMobile_HeaderDetails headerDetails, List<FormSubmissionQuestion> questions = null, bool isEdit = false)
        {
            var invQuestionItemList = new List<InvQuestionItem>();

            var repo = ((IApp)Application.Current).Container.Resolve<IInvMobileItemRepository>();


            // Barcode lock: outside edit mode it is unlocked, and in edit mode it is locked only
            // when the ticket belongs to another user.
            var locked = isEdit;
            if (isEdit)
            {
                // Check if this ticket is assigned to another user.
                if (headerDetails?.AuditPersonnelKey != ((IApp)Application.Current).CurrentUser.UserId)
                {
                    locked = true;
                }
                else
                {
                    locked = false;
                }
            }

            // The barcode is read from position 0 of questions when given, else from
            // headerDetails.
            var barcodeValue = questions != null ? questions[0].FormSubmissionAnswer.AnswerValue : headerDetails?.Barcode;
            var invMobileItems =
                await repo.FindAllAsync(dto => dto.ItemNumber.Equals(barcodeValue) && dto.IsActive == true);

            // A locked barcode uses the locked table-list type; otherwise it uses manual barcode
            // entry.
            var barcodeQuestionType = (locked) ? "TableList_InvMobileItem_Locked" : "BarcodeManual";

            var barcodeItem = new InvQuestionItem
            {
                QuestionTitle = "Barcode",
                QuestionType = barcodeQuestionType,
                Token = "Barcode",
                AnswerValue = barcodeValue,
                IsRequired = false
            };

            var itemValue = questions != null ? questions[1].FormSubmissionAnswer.AnswerValue : headerDetails?.ItemNumber;

            // Outside edit mode, Item # follows the stored HasLocked flag. In edit mode the
            // ownership check decides, whatever the flag says.
            locked = questions != null ? questions[1].HasLocked : false;
            if (isEdit)
            {
                // Check if this ticket is assigned to another user.
                if (headerDetails?.AuditPersonnelKey != ((IApp)Application.Current).CurrentUser.UserId)
                {
                    locked = true;
                }
                else
                {
                    locked = false;
                }
            }

            barcodeQuestionType = (locked) ? "TableList_InvMobileItem_Locked" : "TableList_InvMobileItem";

            var itemQuestion = new InvQuestionItem
            {
                QuestionTitle = "Item #",
                QuestionType = barcodeQuestionType,
                Token = "Item",
                AnswerValue = itemValue,
                IsRequired = true
            };

            var itemNameValue = questions != null ? questions[2].FormSubmissionAnswer.AnswerValue : headerDetails?.ItemName;

            locked = questions != null ? questions[2].HasLocked : false;
            // Item Name ends up locked whenever Item # already has a non-empty answer. It is also
            // always locked in edit mode, whoever owns the ticket. Only a question whose item
            // number is null or empty, outside edit mode, gets plain Text.
            locked = !string.IsNullOrEmpty(itemQuestion.AnswerValue);

            if (isEdit)
            {
                locked = true;
            }

            barcodeQuestionType = (locked) ? "TableList_InvMobileItem_Locked" : "Text";

            var itemNameQuestion = new InvQuestionItem
            {
                QuestionTitle = "Item Name",
                QuestionType = barcodeQuestionType,
                Token = "ItemName",
                AnswerValue = itemNameValue,
                IsRequired = true
            };

            // UOM starts unlocked, and only the ownership check in edit mode can lock it.
            locked = false;
            if (isEdit)
            {
                // Check if this ticket is assigned to another user.
                if (headerDetails?.AuditPersonnelKey != ((IApp)Application.Current).CurrentUser.UserId)
                {
                    locked = true;
                }
                else
                {
                    locked = false;
                }
            }

            barcodeQuestionType = (locked) ? "TableList_InvMobileItem_Locked" : "TableList_InvMobileItemUom";

            var uomValue = questions != null ? questions[3].FormSubmissionAnswer.AnswerValue : headerDetails?.Uom;

            var uomQuestion = new InvQuestionItem
            {
                QuestionTitle = "UOM",
                QuestionType = barcodeQuestionType,
                Token = "UOM",
                AnswerValue = uomValue,
                IsRequired = false
            };

            // Quantity Requested applies the same ownership rule to the carried-over flag, so it
            // is locked exactly when UOM is.
            if (isEdit)
            {
                // Check if this ticket is assigned to another user.
                if (headerDetails?.AuditPersonnelKey != ((IApp)Application.Current).CurrentUser.UserId)
                {
                    locked = true;
                }
                else
                {
                    locked = false;
                }
            }

            barcodeQuestionType = (locked) ? "TableList_InvMobileItem_Locked" : "Numerical";

            // QtyRequested is turned into its string form, or the value is null when headerDetails
            // is null.
            var quantityRequestedValue = questions != null ? questions[4].FormSubmissionAnswer.AnswerValue : headerDetails?.QtyRequested.ToString();

            var quantityRequestedQuestion = new InvQuestionItem
            {
                QuestionTitle = "Quantity Requested",
                QuestionType = barcodeQuestionType,
                Token = "QuantityRequested",
                AnswerValue = quantityRequestedValue,
                IsRequired = false
            };

            // Quantity Picked reads QtyCount, the same field count sheets show as Quantity
            // Counted. It is never locked.
            var quantityPickedValue = questions != null ? questions[5].FormSubmissionAnswer.AnswerValue : headerDetails?.QtyCount.ToString();

            var quantityPickedQuestion = new InvQuestionItem
            {
                QuestionTitle = "Quantity Picked",
                QuestionType = "Numerical",
                Token = "QuantityPicked",
                AnswerValue = quantityPickedValue,
                IsRequired = false
            };

            var areaValue = questions != null ? questions[6].FormSubmissionAnswer.AnswerValue : headerDetails?.Area;

            var areaQuestionType = "TableList_InvMobileItemLocationArea";

            var areaQuestion = new InvQuestionItem
            {
                QuestionTitle = "Area",
                QuestionType = areaQuestionType,
                Token = "Area",
                AnswerValue = areaValue,
                IsRequired = false
            };

            // The comment sits at position 7, one later than in count sheets, because Quantity
            // Requested adds a question.
            var commentsValue = questions != null ? questions[7].FormSubmissionAnswer.AnswerValue : headerDetails?.Comments;

            var commentsQuestion = new InvQuestionItem
            {
                QuestionTitle = "Comment",
                QuestionType = "LongText",
                Token = "Comment",
                AnswerValue = commentsValue,
                IsRequired = false
            };

            // This order matches positions 0 to 7 read from questions above, so the two must
            // change together.
            invQuestionItemList.Add(barcodeItem);
            invQuestionItemList.Add(itemQuestion);
            invQuestionItemList.Add(itemNameQuestion);
            invQuestionItemList.Add(uomQuestion);
            invQuestionItemList.Add(quantityRequestedQuestion);
            invQuestionItemList.Add(quantityPickedQuestion);
            invQuestionItemList.Add(areaQuestion);
            invQuestionItemList.Add(commentsQuestion);

            return invQuestionItemList;
        }

        /// <summary>
        /// Maps each question to a new FormSubmissionQuestion in list order, and an empty list
        /// gives an empty result. Every entry gets -1 placeholder ids, SortOrder 0 and BatchNumber
        /// 1. The question's type is carried over as the answer's AnswerValueType, and its title as
        /// Question.
        /// </summary>
        public static List<FormSubmissionQuestion> GetListItems(List<InvQuestionItem> invQuestionItems)
        {
            var list = new List<FormSubmissionQuestion>();

            foreach (var invQuestionItem in invQuestionItems)
            {
                // Whitespace is stripped before the token is uppercased and prefixed with '#'. For
                // example, "InventoryLocation" gives "#INVENTORYLOCATION" and "Quantity Counted"
                // gives "#QUANTITYCOUNTED". A null Token makes Regex.Replace throw.
                var tokenName = System.Text.RegularExpressions.Regex.Replace(invQuestionItem.Token, @"\s", "");

                var formSubmissionQuestion = new FormSubmissionQuestion()
                {
                    AllowDuplication = false,
                    AllowDescription = false,
                    AllowVendor = false,
                    FormSubmissionAnswer = new FormSubmissionAnswer()
                    {
                        AnswerValue = invQuestionItem.AnswerValue,
                        AnswerValueType = invQuestionItem.QuestionType,
                        FormSubmissionQuestion = null,
                        FormSubmissionQuestionId = -1,
                        IsPublished = false,
                        SubContractorId = null,
                        TextAnswer = string.Empty
                    },
                    FormSubmissionCategory = null,
                    FormSubmissionAnswerId = -1,
                    FormSubmissionCategoryId = -1,
                    OriginalFormCategoryQuestionServerId = -1,
                    IsPublished = false,
                    SortOrder = 0,
                    Question = invQuestionItem.QuestionTitle,
                    Token = $"#{tokenName.ToUpper()}",
                    IsRequired = invQuestionItem.IsRequired,
                    EntryType = "EntryType",
                    FormSubmissionQuestionFieldMask = null,
                    HasError = false,
                    ErrorMessage = "Error Message",
                    BatchNumber = 1
                };
                list.Add(formSubmissionQuestion);
            }
            return list;
        }

        /// <summary>
        /// Builds one FormSubmissionQuestion with exactly the field values GetListItems gives each
        /// list entry, including the same token rule.
        /// </summary>
        public static FormSubmissionQuestion GetSingleFormSubmissionQuestion(InvQuestionItem item)
        {
            var tokenName = System.Text.RegularExpressions.Regex.Replace(item.Token, @"\s", "");

            return new FormSubmissionQuestion()
            {
                AllowDuplication = false,
                AllowDescription = false,
                AllowVendor = false,
                FormSubmissionAnswer = new FormSubmissionAnswer()
                {
                    AnswerValue = item.AnswerValue,
                    AnswerValueType = item.QuestionType,
                    FormSubmissionQuestion = null,
                    FormSubmissionQuestionId = -1,
                    IsPublished = false,
                    SubContractorId = null,
                    TextAnswer = string.Empty
                },
                FormSubmissionCategory = null,
                FormSubmissionAnswerId = -1,
                FormSubmissionCategoryId = -1,
                OriginalFormCategoryQuestionServerId = -1,
                IsPublished = false,
                SortOrder = 0,
                Question = item.QuestionTitle,
                Token = $"#{tokenName.ToUpper()}",
                IsRequired = item.IsRequired,
                EntryType = "EntryType",
                FormSubmissionQuestionFieldMask = null,
                HasError = false,
                ErrorMessage = "Error Message",
                BatchNumber = 1
            };
        }

        /// <summary>
        /// Produces, entry for entry and in list order, the same FormSubmissionQuestion values as
        /// GetListItems.
        /// </summary>
        public static List<FormSubmissionQuestion> GetCreateCountSheetListItems(List<InvQuestionItem> invQuestionItems, InvMobile_Header invMobileHeader)
        {
            var list = new List<FormSubmissionQuestion>();

            foreach (var invQuestionItem in invQuestionItems)
            {
                // Same token rule as GetListItems: strip whitespace, uppercase, then prefix '#'.
                var tokenName = System.Text.RegularExpressions.Regex.Replace(invQuestionItem.Token, @"\s", "");

                var formSubmissionQuestion = new FormSubmissionQuestion()
                {
                    AllowDuplication = false,
                    AllowDescription = false,
                    AllowVendor = false,
                    FormSubmissionAnswer = new FormSubmissionAnswer()
                    {
                        AnswerValue = invQuestionItem.AnswerValue,
                        AnswerValueType = invQuestionItem.QuestionType,
                        FormSubmissionQuestion = null,
                        FormSubmissionQuestionId = -1,
                        IsPublished = false,
                        SubContractorId = null,
                        TextAnswer = string.Empty
                    },
                    FormSubmissionCategory = null,
                    FormSubmissionAnswerId = -1,
                    FormSubmissionCategoryId = -1,
                    OriginalFormCategoryQuestionServerId = -1,
                    IsPublished = false,
                    SortOrder = 0,
                    Question = invQuestionItem.QuestionTitle,
                    Token = $"#{tokenName.ToUpper()}",
                    IsRequired = invQuestionItem.IsRequired,
                    EntryType = "EntryType",
                    FormSubmissionQuestionFieldMask = null,
                    HasError = false,
                    ErrorMessage = "Error Message",
                    BatchNumber = 1
                };
                list.Add(formSubmissionQuestion);
            }
            return list;
        }
    }
}
