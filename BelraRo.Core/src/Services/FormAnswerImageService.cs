/*
 * Keeps local records of form answer images in a repository and their files in an image container
 * in step. The delete paths remove the file at the record's Path before deleting the record, so a
 * failing file delete leaves the record in place. ClearAllData empties only the repository and
 * leaves files behind, while ClearAllNewImages removes both the file and the record for each image
 * flagged IsNew.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class FormAnswerImageService : ServiceBase, IFormAnswerImageService
    {
        private readonly IFormAnswerImageRepository _formAnswerImageRepository;
        private readonly IImageContainer _imageContainer;

        public FormAnswerImageService(IAppRepositoryManager appRepositoryManager, IFormAnswerImageRepository formAnswerImageRepository,
            IImageContainer imageContainer) : base(appRepositoryManager)
        {
            _formAnswerImageRepository = formAnswerImageRepository;
            _imageContainer = imageContainer;
        }

        /// <summary>
        /// A null image is ignored, and only the record is stored; no file is written here.
        /// </summary>
        public async Task Save(FormAnswerImage formAnswerImage)
        {
            if (formAnswerImage != null)
            {
                await _formAnswerImageRepository.InsertAsync(formAnswerImage);
            }
        }

        public async Task Delete(FormAnswerImage formAnswerImage)
        {
            if (formAnswerImage != null)
            {
                // The file goes first; if DeleteFile throws, the repository delete never runs and
                // the record stays.
                _imageContainer.DeleteFile(formAnswerImage.Path);
                await _formAnswerImageRepository.DeleteAsync(formAnswerImage);
            }
        }

        public async Task SetIsNew(string answerId, bool isNew)
        {
            // answerId is parsed inside the predicate, so a value that is not an integer makes
            // int.Parse throw when the predicate is evaluated; the match is against the image
            // row's Id.
            var formAnswerImage = await _formAnswerImageRepository.FirstOrDefaultAsync(a => a.Id == int.Parse(answerId));
            if (formAnswerImage != null)
            {
                formAnswerImage.IsNew = isNew;
                await _formAnswerImageRepository.UpdateAsync(formAnswerImage);
            }
        }

        /// <summary>
        /// Removes every record but no files, unlike ClearAllNewImages.
        /// </summary>
        public async Task ClearAllData()
        {
            await _formAnswerImageRepository.DeleteAllAsync();
        }

        public async Task ClearAllNewImages()
        {
            var allImages = await _formAnswerImageRepository.AllAsync();
            // Loads all records and filters IsNew in memory before deleting the matches.
            await DeleteImages(allImages.Where(x => x.IsNew).ToList());
        }

        public async Task DeleteImages(IEnumerable<FormAnswerImage> imageAnswers)
        {
            // Items are deleted one at a time; an exception stops the loop, so earlier images are
            // gone while later ones remain.
            foreach (var image in imageAnswers)
            {
                _imageContainer.DeleteFile(image.Path);
                await _formAnswerImageRepository.DeleteAsync(image);
            }
        }
    }
}
