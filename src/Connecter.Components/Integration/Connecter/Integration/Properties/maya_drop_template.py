# Dropped on Maya's viewport: imports the asset named below into the open scene.
import maya.cmds as cmds

assetPath=r"{0}"

def onMayaDroppedPythonFile(*args):
    cmds.file(assetPath, i=True)
