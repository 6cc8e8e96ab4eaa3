/*
 * Two parameterless archive-tree actions: test-tree setup and a node check.
 */
namespace JALRINIX.Common.Services {

   public interface IArchiveTreeService {
      void InitTestArchiveTree();
      void CheckTransferVertriebswegToRekoLiefNodes();
   }
}
