/*
 * Gives one shared database context to five repositories and builds each repository only on first
 * use. The constructor stores the context and then calls Initialize. Initialize wraps a factory
 * for every repository in a Lazy. Each property reads Lazy.Value, so the first access creates the
 * repository and every later access returns that same instance.
 */
using System;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;

namespace BelraRo.Core.Repositories
{
    public  class AppRepositoryManager : IAppRepositoryManager
    {
        private readonly IAppDatabase _context;

        public AppRepositoryManager(IAppDatabase context)
        {
            _context = context;
            Initialize();
        }

        
        private Lazy<IUserFormRepository> _userFormRepository;

        public IUserFormRepository UserFormRepository => _userFormRepository.Value;
      
        private Lazy<IJobFormRepository> _jobFormRepository;

        public IJobFormRepository JobFormRepository => _jobFormRepository.Value;
        
        private Lazy<ISystemUserRepository> _systemUserRepository;

        public ISystemUserRepository SystemUserRepository => _systemUserRepository.Value;
        
        private Lazy<IRowVersionsRepository> _rowVersionsRepository;

        public IRowVersionsRepository RowVersionsRepository => _rowVersionsRepository.Value;

        private Lazy<IFormRepository> _formRepository;

        public IFormRepository FormRepository => _formRepository.Value;

        private void Initialize()
        {
            // The factories read _context only when they run, which is after the constructor has
            // assigned it. The default Lazy mode lets only one thread build each instance.
            _userFormRepository = new Lazy<IUserFormRepository>(() => new UserFormRepository(_context));
            _jobFormRepository = new Lazy<IJobFormRepository>(() => new JobFormRepository(_context));
            _systemUserRepository = new Lazy<ISystemUserRepository>(() => new SystemUserRepository(_context));
            _rowVersionsRepository = new Lazy<IRowVersionsRepository>(() => new RowVersionsRepository(_context));
            _formRepository = new Lazy<IFormRepository>(() => new FormRepository(_context));
        }
    }
}
