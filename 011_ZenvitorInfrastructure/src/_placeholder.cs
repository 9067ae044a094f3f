namespace Zenvitor.Infrastructure { }
